/*
 * One column setting for a user: name, display label and enabled flag.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class uspGetUserEnabledColumns_Result
    {
        public string ColumnName { get; set; }
        public string DisplayName { get; set; }
        public bool IsEnabled { get; set; }
    }
}
