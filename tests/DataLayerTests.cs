/*
 * Exercises the local SQLite layer without the screens: the schema a fresh or upgraded database
 * ends with, the merge of received service clients and their UI settings, the merge of status
 * changes, and the clean-up of queued work requests. The schema test builds its own data folder
 * and AppData, while the others start the app through AppFixture, sign in, and call AppData's
 * tables and merge methods directly. Results are checked against the stub API's state, which is
 * read under its lock, and against the local tables.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Database;
using RapidServiceRequest.Models;
using RapidServiceRequest.ViewModels.Home;
using SQLite;
using Xunit;
using static RapidServiceRequest.Tests.AppFixture;

namespace RapidServiceRequest.Tests
{
    // The local database and the merges the sync and the screens rest on.
    public class DataLayerTests
    {
        /// <summary>
        /// Runs once on an empty folder, where Init creates the schema, and once on a file that
        /// already holds the version 1 layout, where Init has to upgrade it to version 2 and keep
        /// the data.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EveryTableHoldsTheColumnsItsModelMapsInAFreshOrAnUpgradedDatabase(bool fromVersion1)
        {
            // A fresh data folder, as the Android head gives the app (AppFixture does the same).
            var folder = Path.Combine(Path.GetTempPath(), "rsr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Documents"));
            // HOME is set before Platform.Init so the MyDocuments path used below and by AppData
            // resolves inside this temporary folder.
            Environment.SetEnvironmentVariable("HOME", folder);
            RapidServiceRequest.Droid.Platform.Init();

            if (fromVersion1)
            {
                // The layout of version 1, with a signed-in user in it.
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "rsr_data.db3");
                // The version 1 file is written at the path AppData opens, so Init finds it
                // instead of creating a new one.
                using (var old = new SQLiteConnection(path))
                using (var script = new StreamReader(typeof(RSRDatabase).Assembly.GetManifestResourceStream("RapidServiceRequest.Assets.SQL.Update.1.sql")))
                {
                    // The embedded script holds several statements joined by a marker; each piece
                    // goes to its own Execute call.
                    foreach (var statement in script.ReadToEnd().Split("--BEGIN-STATEMENT--"))
                    {
                        old.Execute(statement);
                    }
                    old.Execute("INSERT INTO user (user_id, username) VALUES (?, ?)", 1, "alice@example.com");
                    // Marking the file as version 1 makes Init treat it as an old database to
                    // upgrade.
                    old.Execute("PRAGMA user_version = 1");
                }
            }

            var data = new AppData();
            data.Init();

            Assert.Equal(2, data.Database.GetVersion());
            var connection = data.Database.Connection;
            // Every AppData property whose type derives from BaseTable<T> contributes its T;
            // Distinct drops repeats, so adding or removing a table changes the count of 14 and
            // fails here.
            var entities = typeof(AppData).GetProperties().Select(p => TableEntity(p.PropertyType)).Where(t => t != null).Distinct().ToList();
            Assert.Equal(14, entities.Count);
            foreach (var entity in entities)
            {
                var mapping = connection.GetMapping(entity);
                // GetTableInfo reads the columns that exist in the file; every mapped column must
                // be among them, while extra columns in the table are allowed.
                var columns = connection.GetTableInfo(mapping.TableName).Select(c => c.Name).ToList();
                Assert.All(mapping.Columns, c => Assert.Contains(c.Name, columns));
            }
            if (fromVersion1)
            {
                // The user row written into the version 1 layout is still found as the logged user
                // after the upgrade.
                Assert.Equal("alice@example.com", data.UserTable.GetLoggedUser().Username);
            }
        }

        [Fact]
        public async Task ReceivedServiceClientsKeepThePrimaryAndReplaceTheUiSettings()
        {
            await using var app = await StartAsync();
            var data = app.App.Data;
            await data.LoginAsync("alice@example.com", "Alice#2024");
            // The list is fetched from the stub once and then merged three times, first whole and
            // then cut down.
            var received = await data.ServiceClientsRemoteService.Get(data);

            await data.MergeReceivedServiceClients(received);
            // With no primary yet, the most recently ordered client becomes it.
            Assert.Equal(new[] { 501 }, Primaries(data));

            // A primary chosen locally must survive the next merge of the same list instead of
            // falling back to 501.
            data.ServiceClientTable.SetPrimary(data.ServiceClientTable.FindByClientID(502));
            // A setting for a client the server never sent: because the merge replaces the UI
            // settings, the local count afterwards equals the sum of the received clients'
            // settings and this row is gone.
            data.UiSettingTable.InsertItemLocal(new UiSetting { ServiceClientID = 999, Name = "Stale" });
            await data.MergeReceivedServiceClients(received);
            Assert.Equal(new[] { 502 }, Primaries(data));
            var settings = data.UiSettingTable.GetAllLocal();
            Assert.Equal(received.Sum(c => c.UISettings.Count), settings.Count);
            Assert.DoesNotContain(settings, s => s.ServiceClientID == 999);

            // A primary the server no longer sends is removed and another client becomes primary.
            await data.MergeReceivedServiceClients(received.Where(c => c.ServiceClientID == 501).ToList());
            Assert.Equal(new[] { 501 }, Primaries(data));
            // Client 502 is removed locally as well, so the merge drops clients missing from the
            // received list.
            Assert.Equal(1, data.ServiceClientTable.Count());
        }

        [Fact]
        public async Task StatusChangesMergeWithoutDuplicatesAndApplyCreatedAndConvertedJobs()
        {
            await using var app = await StartAsync();
            var data = app.App.Data;
            await data.LoginAsync("alice@example.com", "Alice#2024");
            var model = new StatusChangeViewModel(data);

            // Loading the same server data twice must not duplicate rows: both the table and the
            // panel's collection end with the stub's count.
            await Ui(() => model.LoadStatusChanges());
            await Ui(() => model.LoadStatusChanges());
            int seeded;
            // The stub's state is read only while holding its lock, as everywhere else in these
            // tests.
            lock (app.Api.State)
            {
                seeded = app.Api.State.StatusChanges.Count;
            }
            Assert.Equal(seeded, data.JobStatusChangeTable.GetAllLocalByUserID(1).Count);
            Assert.Equal(seeded, await Ui(() => model.StatusChangeCollection.Count));

            // Job 2003 (three changes) is converted (999); job 2002 (changes 3 h and 2 h ago) is
            // created anew 2.5 h ago (1).
            lock (app.Api.State)
            {
                var now = ApiStub.ApiState.WholeSeconds(DateTime.UtcNow);
                app.Api.State.StatusChanges.Add(new ApiStub.StatusChangeRecord { ClientID = 501, JobID = 2003, PrevStatusID = 128, StatusID = 999, UpdateDate = now });
                app.Api.State.StatusChanges.Add(new ApiStub.StatusChangeRecord { ClientID = 501, JobID = 2002, StatusID = 1, UpdateDate = now.AddHours(-2.5) });
            }
            await Ui(() => model.LoadStatusChanges());

            var rows = data.JobStatusChangeTable.GetAllLocalByUserID(1);
            Assert.Equal(new[] { 999 }, rows.Where(r => r.JobID == 2003).Select(r => r.StatusID));
            Assert.Equal(new[] { 30 }, rows.Where(r => r.JobID == 2002).Select(r => r.StatusID));
            // Worked count: job 2003 loses its three rows and gains the 999 row (−3 + 1); job 2002
            // loses its change from 3 h ago, which is older than the re-creation, and the status-1
            // row is not kept either (−1), leaving only its 2 h old row with status 30.
            Assert.Equal(seeded - 3 + 1 - 1, rows.Count);
        }

        [Fact]
        public async Task ExpiredAndReceivedWorkRequestsAreRemoved()
        {
            await using var app = await StartAsync();
            var data = app.App.Data;
            await data.LoginAsync("alice@example.com", "Alice#2024");
            // Midnight of the local day n days from today, converted to UTC and given as a string
            // like the other JobDate values here.
            string Days(int days) => DateTimeUtil.LocalToUtc(DateTime.Today.AddDays(days)).ToString();
            var table = data.WorkRequestSyncTable;
            table.InsertItemLocal(new WorkRequestSync { JobName = "week old", JobDate = Days(-7) });
            table.InsertItemLocal(new WorkRequestSync { JobName = "six days old", JobDate = Days(-6) });
            table.InsertItemLocal(new WorkRequestSync { JobName = "no date" });
            table.InsertItemLocal(new WorkRequestSync { JobName = "received", JobDate = Days(1), LocalStatus = WorkRequestSyncStatus.SendSuccess, LocalReceivedID = 2001 });
            table.InsertItemLocal(new WorkRequestSync { JobName = "sent, not in jobs", JobDate = Days(1), LocalStatus = WorkRequestSyncStatus.SendSuccess, LocalReceivedID = 2999 });
            table.InsertItemLocal(new WorkRequestSync { JobName = "to resend", JobDate = Days(1), LocalStatus = WorkRequestSyncStatus.Resend, LocalReceivedID = 2001 });

            // Together the two calls must remove the week-old draft and the sent request whose
            // received ID (2001) is among the loaded jobs. The six-days-old one, the one with no
            // date, the sent one with no matching job and the one marked for resending stay.
            table.RemoveExpiredRecords();
            await data.JobTable.LoadLocalByRemote();

            // Ordinal ordering gives a fixed sequence to compare, whatever order the table
            // returns.
            Assert.Equal(new[] { "no date", "sent, not in jobs", "six days old", "to resend" }, table.GetAllLocal().Select(r => r.JobName).OrderBy(n => n, StringComparer.Ordinal));
        }

        /// <summary>
        /// IDs of the local clients flagged primary; as an array, the assertions also prove that
        /// there is exactly one.
        /// </summary>
        private static int[] Primaries(AppData data) =>
            data.ServiceClientTable.GetAllLocal().Where(c => c.IsPrimary).Select(c => c.ServiceClientID).ToArray();

        /// <summary>
        /// Walks the base-type chain to the BaseTable&lt;T&gt; the table derives from and returns
        /// its T. It returns null for properties that are not tables, which the caller filters out.
        /// </summary>
        private static Type TableEntity(Type table)
        {
            for (var t = table; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(BaseTable<>))
                {
                    return t.GetGenericArguments()[0];
                }
            }
            return null;
        }
    }
}
