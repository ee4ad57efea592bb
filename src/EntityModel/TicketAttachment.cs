/*
 * Attachment record for a ticket: file name, size, uploader and creation time. TicketID is
 * nullable.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class TicketAttachment
    {
        public int TicketAttachmentID { get; set; }
        public int? TicketID { get; set; }
        public string Filename { get; set; }
        public int FileSize { get; set; }
        public DateTime CreatedOn { get; set; }
        public string UploadedBy { get; set; }
    }
}
