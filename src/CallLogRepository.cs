/*
 * Stores and reads call log rows and the table that links phone extensions to user names, and each
 * method opens its own short-lived entity context. Save always inserts. Update looks a call up by
 * CallId and either changes its status and user or inserts the call as new. GetOnGoingCall finds a
 * user's call with a given status. SaveUserExtensions merges a list of read users into the
 * extension table and writes it with one save.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    public class CallLogRepository : ICallLogRepository
    {
        /// <summary>
        ///     Save call dtl
        /// </summary>
        /// <param name="callLog"></param>
        /// <returns>success and error</returns>
        public string Save(CallLog callLog)
        {
            // Once SaveChanges completes, this text is overwritten. If SaveChanges throws, the
            // exception leaves the method, so this value is never returned.
            var retMessage = "Error Occurred";
            // Both stamps are UTC and overwrite whatever values the caller set.
            callLog.CreatedDate = DateTime.UtcNow;
            callLog.UpdatedDate = DateTime.UtcNow;
            using (var context = new Ralteto_DatabaseEntities())
            {
                context.CallLogs.Add(callLog);
                context.SaveChanges();
                retMessage = "Call Log Saved Successfully";
            }

            return retMessage;
        }


        /// <summary>
        ///     Update call dtl
        /// </summary>
        /// <param name="callLog"></param>
        /// <returns>success and error</returns>
        public string Update(CallLog callLog)
        {
            var retMessage = "Error Occurred";
            using (var context = new Ralteto_DatabaseEntities())
            {
                // Rows are matched only on CallId. On a hit, only the update stamp, CallStatusId
                // and UserName are taken from the incoming object.
                var existingCallLog = context.CallLogs.FirstOrDefault(x => x.CallId == callLog.CallId);
                if (existingCallLog != null)
                {
                    existingCallLog.UpdatedDate = DateTime.UtcNow;
                    existingCallLog.CallStatusId = callLog.CallStatusId;
                    existingCallLog.UserName = callLog.UserName;

                    // The entity is already tracked from the query, so marking it Modified writes
                    // all of its columns, not only the three that changed.
                    context.Entry(existingCallLog).State = EntityState.Modified;
                    context.SaveChanges();
                    retMessage = "Call Log updated Successfully";
                }

                else
                {
                    // When no row has this CallId, the incoming object is inserted whole with
                    // fresh UTC stamps, which gives the same result as Save.
                    callLog.UpdatedDate = DateTime.UtcNow;
                    callLog.CreatedDate = DateTime.UtcNow;
                    context.CallLogs.Add(callLog);
                    context.SaveChanges();
                    retMessage = "Call Log Saved Successfully";
                }
            }

            return retMessage;
        }


        /// <summary>
        ///     Map user extensions
        /// </summary>
        /// <returns>user extentions</returns>
        public List<UserExtension> MapUserExtention()
        {
            List<UserExtension> users;

            using (var context = new Ralteto_DatabaseEntities())
            {
                // Loads the whole extension table into a list that stays usable after the context
                // is disposed.
                users = context.UserExtensions.ToList();
            }

            return users;
        }

        /// <summary>
        ///     on going call
        /// </summary>
        /// <param name="username"></param>
        /// <returns>ongoing call log</returns>
        public CallLog GetOnGoingCall(string username)
        {
            using (var context = new Ralteto_DatabaseEntities())
            {
                // The stored name is lowered but not trimmed, while the given name is both trimmed
                // and lowered. With no ordering, the first row the database returns wins when
                // several match status 3.
                return context.CallLogs.FirstOrDefault(x => x.CallStatusId == 3 && x.UserName.ToLower() == username.Trim().ToLower());
            }
        }

        public bool SaveUserExtensions(List<ReadUser> readExtensions)
        {
            var retVal = false;
            using (var context = new Ralteto_DatabaseEntities())
            {
                var extensions = context.UserExtensions.ToList();
                foreach (var item in readExtensions)
                {
                    // A user value that does not parse as an integer leaves the extension at 0.
                    // For example, "abc" gives 0, so every such entry is matched against the same
                    // extension-0 row.
                    var phoneExtension = 0;
                    int.TryParse(item.user, out phoneExtension);
                    // When userName is null, the first and last names are joined with no space, so
                    // "Ann" and "Lee" give "AnnLee".
                    var userExt = new UserExtension
                    {
                        PhoneExtension = phoneExtension,
                        UserName = item.userName == null ? item.first_name + item.last_name : item.userName
                    };

                    // An added extension joins the list, so a later entry with the same one renames it.
                    var existingUserExtension = extensions.FirstOrDefault(x => x.PhoneExtension == userExt.PhoneExtension);
                    if (existingUserExtension == null)
                    {
                        context.UserExtensions.Add(userExt);
                        extensions.Add(userExt);
                    }
                    else
                    {
                        // The comparison ignores case, so a name that differs only in case is not
                        // written.
                        if (!existingUserExtension.UserName.Equals(userExt.UserName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            existingUserExtension.UserName = userExt.UserName;
                            // One added earlier in this list is still inserted, under the new name.
                            if (context.Entry(existingUserExtension).State != EntityState.Added)
                                context.Entry(existingUserExtension).State = EntityState.Modified;
                        }
                    }
                }

                // All inserts and renames are written in one SaveChanges. If it throws, the
                // exception propagates, so a return of true means the save completed.
                context.SaveChanges();
                retVal = true;
            }

            return retVal;
        }
    }
}
