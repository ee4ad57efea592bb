/*
 * Exercises the call log repository against the test database: saving and updating call records,
 * looking up a user's ongoing call, and storing maps from phone extension to user name. Within
 * each test the later calls read what the earlier ones wrote, so their order matters.
 */
using System.Collections.Generic;
using System.Linq;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Repository;
using Jalredex.TicketingSystem.EntityModel;
using Xunit;

namespace Backend.Tests
{
    public class CallLogTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so tests share no repository object;
        /// they share state only through the database.
        /// </summary>
        private readonly ICallLogRepository _repository = new CallLogRepository();

        [Fact]
        public void SavesUpdatesAndFindsTheOngoingCall()
        {
            var call = new CallLog { CallStatusId = 1, UserName = "CallAgent" };
            Assert.Equal("Call Log Saved Successfully", _repository.Save(call));
            Assert.True(call.CallId > 0);
            // A call saved with status 1 is not expected to count as ongoing, even though the
            // lookup name differs from the saved one only in case.
            Assert.Null(_repository.GetOnGoingCall("callagent"));

            Assert.Equal("Call Log updated Successfully", _repository.Update(new CallLog { CallId = call.CallId, CallStatusId = 3, UserName = "CallAgent" }));
            // After the update to status 3 the same call is found despite the surrounding spaces
            // and upper case, so the lookup is expected to trim and ignore case.
            Assert.Equal(call.CallId, _repository.GetOnGoingCall("  CALLAGENT ").CallId);
        }

        [Fact]
        public void UpdateOfAnUnknownCallAddsIt()
        {
            // An update for an id that does not exist is expected to insert the call and answer
            // with the save message rather than the update message.
            Assert.Equal("Call Log Saved Successfully", _repository.Update(new CallLog { CallId = 987654, CallStatusId = 3, UserName = "NewCaller" }));
            Assert.NotNull(_repository.GetOnGoingCall("newcaller"));
        }

        [Fact]
        public void StoresUserExtensionsAndRenamesOnlyOnARealChange()
        {
            Assert.True(_repository.SaveUserExtensions(new List<ReadUser>
            {
                new ReadUser { user = "701", userName = "alice" },
                new ReadUser { user = "702", first_name = "Bob", last_name = "Smith" }
            }));
            var stored = _repository.MapUserExtention();
            Assert.Equal("alice", stored.Single(x => x.PhoneExtension == 701).UserName);
            // With no userName given, the stored name is expected to be the first and last names
            // joined with no space.
            Assert.Equal("BobSmith", stored.Single(x => x.PhoneExtension == 702).UserName);

            // Second batch: extension 701 differs only in case, 702 really changes, and 703
            // appears twice with different names.
            _repository.SaveUserExtensions(new List<ReadUser> { new ReadUser { user = "701", userName = "ALICE" }, new ReadUser { user = "702", userName = "carol" }, new ReadUser { user = "703", userName = "dan" }, new ReadUser { user = "703", userName = "erin" } });
            stored = _repository.MapUserExtention();
            // Still lower case, because a change of case alone is not treated as a real change.
            Assert.Equal("alice", stored.Single(x => x.PhoneExtension == 701).UserName);
            Assert.Equal("carol", stored.Single(x => x.PhoneExtension == 702).UserName);
            // Of the two entries for 703, the later one is expected to win.
            Assert.Equal("erin", stored.Single(x => x.PhoneExtension == 703).UserName);
        }
    }
}
