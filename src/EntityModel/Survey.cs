/*
 * Survey row linking a ticket number to its survey link, with an open flag and a nullable update
 * time.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class Survey
    {
        public int SurveyId { get; set; }
        public string TicketNumber { get; set; }
        public string SurveyLink { get; set; }
        public bool isOpen { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
