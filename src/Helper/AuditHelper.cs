/*
 * The overloads differ only in where the field label comes from, and each ends in Activity, which
 * sets the type, label, old value and new value. Author and reference id are not in the row;
 * uspInsertMultipleActivityLog and UspUpdateTicket take them as single parameters. activityType is
 * a byte so that ActivityType values cast straight in, for example ContactUpdate as 1.
 */
using System.Collections.Generic;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Helper
{
    /// <summary>
    /// Builds one audit row for a changed field; ticket fields are logged under their display name.
    /// </summary>
    public static class AuditHelper
    {
        public static ActivityDataTest AuditLog(CustomerContact contact, string field, string oldValue, string newValue, byte activityType)
        {
            return Activity(field, oldValue, newValue, activityType);
        }

        public static ActivityDataTest AuditLog(TicketDetailsDto ticket, KeyValuePair<string, TicketFieldTypeDto> field, string oldValue, string newValue, byte activityType)
        {
            // The label falls back to the dictionary key when DisplayName is null. For example,
            // key "DueDate" with no display name logs as "DueDate".
            return Activity(field.Value.DisplayName ?? field.Key, oldValue, newValue, activityType);
        }

        public static ActivityDataTest AuditLog(TicketDetailsDto ticket, string field, string oldValue, string newValue, byte activityType)
        {
            return Activity(field, oldValue, newValue, activityType);
        }

        /// <summary>
        /// The label is the explicit fieldName, not the entry's DisplayName or key.
        /// </summary>
        public static ActivityDataTest AuditLogWithListItem(TicketDetailsDto ticket, KeyValuePair<string, TicketFieldTypeDto> field, string oldValue, string newValue, byte activityType, string fieldName)
        {
            return Activity(fieldName, oldValue, newValue, activityType);
        }

        private static ActivityDataTest Activity(string field, string oldValue, string newValue, byte activityType)
        {
            return new ActivityDataTest
            {
                ActivityTypeID = activityType,
                ActivityField = field,
                OldValue = oldValue,
                NewValue = newValue
            };
        }
    }
}
