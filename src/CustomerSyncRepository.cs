/*
 * Syncs customer contacts from the Intutive_Entities database into the ticketing database and
 * records each run in a sync log table. A caller first uses one of the three fetch methods. Each
 * fetch opens a log row and returns its id through syncLogId. The caller then passes the contacts
 * and that id to InsertOrUpdateTTSCustomerContact, which sends them to a stored procedure and
 * closes the log row with the outcome. Exceptions from the fetches and from the procedure call are
 * written to the error log rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.EntityModel;
using EntityFrameworkExtras.EF6;

namespace Jalredex.TicketingSystem.API.Repository
{
    public class CustomerSyncRepository : ICustomerSyncRepository
    {
        /// <summary>
        /// Created with the repository and shared by every method to record caught exceptions. Each
        /// LogError call opens its own context.
        /// </summary>
        private readonly IErrorRepository errorRepo = new ErrorLogRepository();

        /// <summary>
        /// Get last successful run of customer sync job
        /// </summary>
        /// <returns></returns>
        public CustomerContactSyncLog GetLastRunCustomerSyncLog()
        {
            using (var context = new Ralteto_DatabaseEntities())
            {
                // Takes the newest run by highest SyncId, not by SyncDate. Rows not marked
                // successful are skipped, including rows opened by AddSyncLog and never closed.
                // Returns null when no run has succeeded.
                return context.CustomerContactSyncLogs.Where(x => x.isSuccess == true).OrderByDescending(x => x.SyncId).FirstOrDefault();
            }
        }

        #region SyncJobLogging
        /// <summary>
        /// Add sync log tables
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        private int AddSyncLog(string user)
        {
            // isSuccess is left at its default, so the row does not count as successful until
            // UpdateSyncLog sets it.
            var syncId = 0;
            var syncLog = new CustomerContactSyncLog
            {
                SyncDate = DateTime.UtcNow,
                SyncStartTime = DateTime.UtcNow.TimeOfDay,
                CreatedBy = user,
                CreatedDate = DateTime.UtcNow,
            };
            using (var context = new Ralteto_DatabaseEntities())
            {
                context.CustomerContactSyncLogs.Add(syncLog);
                context.SaveChanges();
                // The id is read after SaveChanges, which writes the store-generated key back to
                // the added entity.
                syncId = syncLog.SyncId;
            }

            return syncId;
        }

        /// <summary>
        /// Upate sync log table
        /// </summary>
        /// <param name="syncId">PK of sync id</param>
        /// <param name="user">user</param>
        /// <param name="isSuccess">is sync success</param>
        private void UpdateSyncLog(int syncId, string user, bool isSuccess)
        {
            // The row is loaded in one context and saved in a second by attaching it as Modified,
            // so every column is rewritten. If no row has this id, syncLog is null and the
            // following assignment throws a NullReferenceException.
            CustomerContactSyncLog syncLog;
            using (var context = new Ralteto_DatabaseEntities())
            {
                syncLog = context.CustomerContactSyncLogs.FirstOrDefault(x => x.SyncId == syncId);
            }

            syncLog.UpdatedBy = user;
            syncLog.UpdatedDate = DateTime.UtcNow;
            syncLog.isSuccess = isSuccess;
            using (var context = new Ralteto_DatabaseEntities())
            {
                context.Entry(syncLog).State = EntityState.Modified;
                context.SaveChanges();
            }
        }
        #endregion

        /// <summary>
        /// Fetch Contact details from Intuitve
        /// </summary>
        /// <param name="lastRunDate"></param>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        public List<CustomerContactDto> GetCustomerContactsFromIntutive(DateTime lastRunDate, string currentUser, out int syncLogId)
        {
            // The log row is opened before the fetch, so a failed fetch still leaves an unfinished
            // row and gives the caller a valid id.
            syncLogId = AddSyncLog(currentUser);

            var contacts = new List<CustomerContactDto>();
            try
            {
                using (var context = new Intutive_Entities())
                {
                    // lastRunDate is passed to the procedure unchanged. The mapping runs in memory
                    // as ToList reads the results, before the context is disposed.
                    var intuitiveContact = context.TTS_uspGetIntuitiveCustomerContactDetails(lastRunDate);

                    contacts = intuitiveContact.Select(x => new CustomerContactDto
                    {
                        ContactFirstName = x.FirstName,
                        ContactLastName = x.LastName,
                        CompanyName = x.CompanyName,
                        Email = x.Email,
                        PhoneNumber = x.Phone,
                        CustomerID = x.CustomerID,
                        City = x.City,
                        State = x.State,
                        PostalCode = x.PostalCode,
                        Country = x.Country,
                        CreatedDate = x.CreatedDate,
                        UpdatedDate = x.UpdatedDate,
                        UniqueContactID = x.UniqueContactID
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                // After logging, the method returns the empty list. The caller therefore sees the
                // same result for a failed fetch as for one with no rows, and
                // InsertOrUpdateTTSCustomerContact will skip that empty list.
                errorRepo.LogError(new ErrorLog
                {
                    ErrorDTM = DateTime.UtcNow,
                    UserId = currentUser,
                    ExceptionType = "ContactSyncException",
                    ExceptionMsg = ex.Message,
                    StackTrace = ex.StackTrace,
                    AppURL = "",
                    OccurredOn = DateTime.UtcNow
                });
            }


            return contacts;
        }


        /// <summary>
        /// Fetch Contact details from Intuitve
        /// </summary>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        public List<CustomerContactDto> GetAllCustomerContactsFromIntutive(string currentUser, out int syncLogId)
        {
            // Follows the same flow as the dated fetch, but the procedure takes no date. Unlike
            // the other two fetches, it also copies the second phone and both extensions.
            syncLogId = AddSyncLog(currentUser);

            var contacts = new List<CustomerContactDto>();
            try
            {
                using (var context = new Intutive_Entities())
                {
                    var intuitiveContact = context.TTS_uspGetIntuitiveCustomerContact_Init();

                    contacts = intuitiveContact.Select(x => new CustomerContactDto
                    {
                        ContactFirstName = x.FirstName,
                        ContactLastName = x.LastName,
                        CompanyName = x.CompanyName,
                        Email = x.Email,
                        PhoneNumber = x.Phone,
                        CustomerID = x.CustomerID,
                        City = x.City,
                        State = x.State,
                        PostalCode = x.PostalCode,
                        Country = x.Country,
                        CreatedDate = x.CreatedDate,
                        UpdatedDate = x.UpdatedDate,
                        UniqueContactID = x.UniqueContactID,
                        Phone2 = x.Phone2,
                        PhoneExt = x.PhoneExt,
                        PhoneExt2 = x.PhoneExt2
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                // The error is logged the same way, and the empty list is returned with the log
                // row still open.
                errorRepo.LogError(new ErrorLog
                {
                    ErrorDTM = DateTime.UtcNow,
                    UserId = currentUser,
                    ExceptionType = "ContactSyncException",
                    ExceptionMsg = ex.Message,
                    StackTrace = ex.StackTrace,
                    AppURL = "",
                    OccurredOn = DateTime.UtcNow
                });
            }


            return contacts;
        }

        public bool InsertOrUpdateTTSCustomerContact(List<CustomerContactDto> contacts, string currentUser, int syncLogId)
        {
            var status = false;
            // A null or empty list returns false without touching the database or calling
            // UpdateSyncLog, so the run's log row stays unfinished.
            if (contacts != null && contacts.Count > 0)
            {
                var ttsContacts = contacts.Select(x => new CustomerContactTest
                {
                    FirstName = x.ContactFirstName,
                    LastName = x.ContactLastName,
                    CompanyName = x.CompanyName,
                    Email = x.Email,
                    Phone = (!string.IsNullOrWhiteSpace(x.PhoneNumber) && x.PhoneNumber.Length > 50) ? x.PhoneNumber.Substring(0, 50) : x.PhoneNumber,
                    CustomerID = x.CustomerID,
                    City = x.City,
                    State = x.State,
                    PostalCode = x.PostalCode,
                    Country = x.Country,
                    UniqueContactID = x.UniqueContactID,
                    Phone2 = (!string.IsNullOrWhiteSpace(x.Phone2) && x.Phone2.Length > 50) ? x.Phone2.Substring(0, 50) : x.Phone2,
                    PhoneExt = (!string.IsNullOrWhiteSpace(x.PhoneExt) && x.PhoneExt.Length > 10) ? x.PhoneExt.Substring(0, 10) : x.PhoneExt,
                    PhoneExt2 = (!string.IsNullOrWhiteSpace(x.PhoneExt2) && x.PhoneExt2.Length > 10) ? x.PhoneExt2.Substring(0, 10) : x.PhoneExt2
                }).ToList();

                // All contacts go to the procedure as one list parameter, so the procedure decides
                // between insert and update for the whole batch in a single call.
                var spInsertOrUpdateContacts = new uspInsertORUpdateCustomerContactDetails()
                {
                    CustomerContactToSync = ttsContacts
                };

                try
                {
                    using (var context = new Ralteto_DatabaseEntities())
                    {
                        // A plain DbContext on the same connection string is needed because the
                        // EntityFrameworkExtras ExecuteStoredProcedure extension is called on its
                        // Database.
                        using (DbContext db =
                            new DbContext(context.Database.Connection.ConnectionString))
                        {
                            db.Database.ExecuteStoredProcedure(spInsertOrUpdateContacts);
                            status = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorRepo.LogError(new ErrorLog
                    {
                        ErrorDTM = DateTime.UtcNow,
                        UserId = currentUser,
                        ExceptionType = "ContactSyncException",
                        ExceptionMsg = ex.Message,
                        StackTrace = ex.StackTrace,
                        AppURL = "",
                        OccurredOn = DateTime.UtcNow
                    });
                }
                // Also runs when the procedure throws, so the run ends as failed.
                UpdateSyncLog(syncLogId, currentUser, status);
            }

            return status;
        }

        /// <summary>
        /// Fetch Contact details from Intuitve by day
        /// </summary>
        /// <param name="lastRunDate"></param>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        public List<CustomerContactDto> GetCustomerContactsFromIntutiveByDay(DateTime lastRunDate, string currentUser, out int syncLogId)
        {
            syncLogId = AddSyncLog(currentUser);

            // Subtracts lastRunDate from local time and truncates toward zero. A gap of 2.9 days
            // gives 2, a date less than a day old gives 0, and a future date gives a negative
            // count.
            var daysSinceLastRun = (int)(DateTime.Now - lastRunDate).TotalDays;
            var contacts = new List<CustomerContactDto>();
            try
            {
                using (var context = new Intutive_Entities())
                {
                    // Only the whole-day count reaches the procedure, so the time of day in
                    // lastRunDate plays no part.
                    var intuitiveContact = context.TTS_uspGetIntuitiveCustomerContactDetailsByDay(daysSinceLastRun);

                    contacts = intuitiveContact.Select(x => new CustomerContactDto
                    {
                        ContactFirstName = x.FirstName,
                        ContactLastName = x.LastName,
                        CompanyName = x.CompanyName,
                        Email = x.Email,
                        PhoneNumber = x.Phone,
                        CustomerID = x.CustomerID,
                        City = x.City,
                        State = x.State,
                        PostalCode = x.PostalCode,
                        Country = x.Country,
                        CreatedDate = x.CreatedDate,
                        UpdatedDate = x.UpdatedDate,
                        UniqueContactID = x.UniqueContactID
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                // As in the other fetches, a failure is logged and an empty list comes back with
                // the log row left open.
                errorRepo.LogError(new ErrorLog
                {
                    ErrorDTM = DateTime.UtcNow,
                    UserId = currentUser,
                    ExceptionType = "ContactSyncException",
                    ExceptionMsg = ex.Message,
                    StackTrace = ex.StackTrace,
                    AppURL = "",
                    OccurredOn = DateTime.UtcNow
                });
            }


            return contacts;
        }
    }
}
