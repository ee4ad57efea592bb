/*
 * Tests the sync of customer contacts from the ERP database into the ticketing database. Each
 * fetch hands back a sync log id through an out parameter, and that id is passed on to the
 * insert-or-update call, which is expected to record the run so that it is read back as the last
 * run. Fetches can cover all contacts, the contacts since a date or those by day, and one test
 * forces a failed fetch by renaming a database function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Repository;
using Xunit;

namespace Backend.Tests
{
    public class CustomerSyncTests
    {
        private readonly ICustomerSyncRepository _repository = new CustomerSyncRepository();

        [Fact]
        public void SyncsErpContactsIntoTheTicketingDatabase()
        {
            var contacts = _repository.GetAllCustomerContactsFromIntutive("syncer", out var syncLogId);
            Assert.True(contacts.Count > 1);
            // The first write stores the fetched contacts under the same user and sync log id as
            // the fetch.
            Assert.True(_repository.InsertOrUpdateTTSCustomerContact(contacts, "syncer", syncLogId));

            var last = _repository.GetLastRunCustomerSyncLog();
            Assert.Equal(syncLogId, last.SyncId);
            Assert.Equal("syncer", last.UpdatedBy);
            var first = contacts.First();
            // One row holding the first contact's external id and first name shows that the
            // contact was copied over.
            Assert.Equal(1L, Db.Count("SELECT count(*) FROM \"dbo\".\"CustomerContact\" WHERE \"ExternalContactID\" = @p0 AND \"ContactFirstName\" = @p1", first.UniqueContactID, first.ContactFirstName));

            // Running the same batch again must update the rows in place: the count for that
            // external id stays at one.
            Assert.True(_repository.InsertOrUpdateTTSCustomerContact(contacts, "syncer", syncLogId));
            Assert.Equal(1L, Db.Count("SELECT count(*) FROM \"dbo\".\"CustomerContact\" WHERE \"ExternalContactID\" = @p0", first.UniqueContactID));
        }

        [Fact]
        public void FetchesOnlyRecentContactsSinceADateOrByDay()
        {
            var all = _repository.GetAllCustomerContactsFromIntutive("syncer", out _);
            var sinceDate = _repository.GetCustomerContactsFromIntutive(DateTime.Now.AddDays(-5), "syncer", out var id1);
            var byDay = _repository.GetCustomerContactsFromIntutiveByDay(DateTime.Now.AddDays(-5), "syncer", out var id2);
            Assert.NotEmpty(sinceDate);
            // A smaller result than the full fetch shows the date filter at work; the seed needs
            // contacts both older and newer than five days.
            Assert.True(sinceDate.Count < all.Count);
            Assert.Equal(sinceDate.Select(x => x.UniqueContactID).OrderBy(x => x), byDay.Select(x => x.UniqueContactID).OrderBy(x => x));
            // Each fetch is expected to open its own sync log entry.
            Assert.NotEqual(id1, id2);
        }

        [Fact]
        public void AnEmptyListWritesNothing()
        {
            _repository.GetAllCustomerContactsFromIntutive("empty-sync", out var syncLogId);
            // An empty list is expected to return false and write no contacts.
            Assert.False(_repository.InsertOrUpdateTTSCustomerContact(new List<CustomerContactDto>(), "empty-sync", syncLogId));
            // No log row for this run gets an isSuccess value, so the entry the fetch opened stays
            // unfinished.
            Assert.Equal(0L, Db.Count("SELECT count(*) FROM \"dbo\".\"CustomerContactSyncLog\" WHERE \"SyncId\" = @p0 AND \"isSuccess\" IS NOT NULL", syncLogId));
        }

        [Fact]
        public void AFailedFetchIsLogged()
        {
            // Renaming the init function in the ERP database makes the fetch fail; the finally
            // block renames it back so that later tests still work.
            Db.Scalar("Intutive_Entities", "ALTER FUNCTION \"dbo\".\"TTS_uspGetIntuitiveCustomerContact_Init\"() RENAME TO \"Init_Away\"");
            try
            {
                Assert.Empty(_repository.GetAllCustomerContactsFromIntutive("failing-sync", out _));
            }
            finally
            {
                Db.Scalar("Intutive_Entities", "ALTER FUNCTION \"dbo\".\"Init_Away\"() RENAME TO \"TTS_uspGetIntuitiveCustomerContact_Init\"");
            }
            // The failure is expected in the error log exactly once, tagged with the fetching
            // user's name.
            Assert.Equal(1L, Db.Count("SELECT count(*) FROM \"dbo\".\"ErrorLog\" WHERE \"UserId\" = 'failing-sync' AND \"ExceptionType\" = 'ContactSyncException'"));
        }
    }
}
