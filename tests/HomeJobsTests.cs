/*
 * Drives the app's screens end to end against the stub API. Each test starts a fresh AppFixture,
 * usually signs in, and then taps views found in the visual tree, running UI work through Ui and
 * polling with Until until the screen, a panel or a count changes. Outcomes are checked in the
 * stub's server state, under its lock, and in the local tables. The private helpers at the end
 * locate the shown screen, the Home panels, dialog and action buttons, and simulate what a
 * renderer would report for taps and pulls. Two theories call the status-change rules directly,
 * with DTOs built by Change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ApiStub;
using RapidServiceRequest.Common;
using RapidServiceRequest.Host;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Services;
using RapidServiceRequest.Views;
using RapidServiceRequest.Views.Controls;
using RapidServiceRequest.Views.Dialogs;
using RapidServiceRequest.Views.Equipment;
using RapidServiceRequest.Views.Home;
using RapidServiceRequest.Views.Jobsites;
using RapidServiceRequest.Views.Profile;
using RapidServiceRequest.Views.ServiceClients;
using RapidServiceRequest.Views.WorkRequests;
using Rg.Plugins.Popup.Services;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xunit;
using static RapidServiceRequest.Tests.AppFixture;

namespace RapidServiceRequest.Tests
{
    // The main screen, the Home panels, job details, notifications and sync, each from the start, signed in as alice.
    public class HomeJobsTests
    {
        [Fact]
        public async Task BottomMenuHeaderAndBackShowTheirScreens()
        {
            await using var app = await SignedInAsync();
            // The loop ends on Sites, so the header and back steps below start from JobsitesView.
            foreach (var (label, screen) in new[] { (AppResources.Requests, typeof(JobListView)), (AppResources.Equipment, typeof(EquipmentView)),
                (AppResources.Clients, typeof(ScListView)), (AppResources.Home, typeof(HomeView)), (AppResources.Sites, typeof(JobsitesView)) })
            {
                // Each tab is found through the UITab bound to its RadBorder and matched on the
                // localized label, so the menu's order does not matter.
                await Ui(() => ViewTree.Tap(ViewTree.Find<RadBorder>(Main(app).FindByName<MenuView>("Menu"), b => (b.BindingContext as UITab)?.Label == label)));
                await Until(() => Shown(app).GetType() == screen);
            }

            // Profile opens from the header; the tap on the back icon goes to the label's parent
            // view.
            await Ui(() => ViewTree.Tap(Main(app).FindByName<GeneralHeader>("Header").FindByName<Label>("ProfileButton")));
            await Until(() => Shown(app) is ProfileView);
            // Back from Profile returns to Sites, the screen shown before it.
            await Ui(() => ViewTree.Tap((View)Main(app).FindByName<GeneralHeader>("Header").FindByName<Label>("BackIcon").Parent));
            await Until(() => Shown(app) is JobsitesView);
            // The hardware back button sent to the MainPage then leaves Sites for Home.
            await Ui(() => ((MainPage)AppStart.ShownPage(app.App)).SendBackButtonPressed());
            await Until(() => Shown(app) is HomeView);
        }

        [Fact]
        public async Task HomeCountsOpenTheRequestListTabAndPullToRefreshReloadsThem()
        {
            await using var app = await SignedInAsync();
            // The pending confirmation needs the clients of the timer's first pass: after it, only a pull reloads.
            await Until(() => Counts(app) == (2, 3, 3) && PendingPanel(app).PendingConfirmationCount == 1);

            // Job 2003 moves from tomorrow to today on the server; a pull reloads the counts.
            lock (app.Api.State)
            {
                // Moving job 2003 from tomorrow to today changes the counts from (2, 3, 3) to (3,
                // 2, 3) once the pull reloads them.
                ApiState.SetJobTime(app.Api.State.Jobs.Single(j => j.PourID == 2003), DateTime.Today.AddHours(15));
            }
            await Ui(() => Pull(app));
            // Waiting until IsRefreshing is false as well ensures the pull has finished before the
            // rows are tapped.
            await Until(() => Counts(app) == (3, 2, 3) && !ViewTree.Find<RefreshView>(Home(app)).IsRefreshing);

            // Each Home row must open the request list with its own tab selected; back returns
            // Home before the next row is tried.
            foreach (var (row, tab) in new[] { (AppResources.TodaysRequests, "ActiveTab"), (AppResources.TomorrowsRequests, "UpcomingTab"), (AppResources.CompletedRequests, "CompletedTab") })
            {
                // A row's title may be a plain Text or the start of a FormattedText, so both forms
                // are matched, and the tap goes to the label's parent.
                await Ui(() => ViewTree.Tap(ViewTree.Find<Label>(Home(app), l => l.Text == row || l.FormattedText?.ToString().StartsWith(row) == true).Parent as View));
                await Until(() => Shown(app) is JobListView list && list.FindByName<TabViewItem>(tab).IsSelected);
                await Ui(() => ((MainPage)AppStart.ShownPage(app.App)).SendBackButtonPressed());
                await Until(() => Shown(app) is HomeView);
            }
        }

        [Fact]
        public async Task StatusChangesShowNewestFirstAndHiddenOnesStayHidden()
        {
            await using var app = await StartAsync();
            // The changes are added before sign-in, so the first load already includes them.
            lock (app.Api.State)
            {
                // Four older changes, so the panel holds more than the ten it shows at first and offers Clear All.
                foreach (var (status, hours) in new[] { (4, 103), (60, 102), (64, 101), (128, 100) })
                {
                    // Client 502's job 2010 gets four different statuses in a row, so the
                    // consecutive-repeat rule keeps all four.
                    app.Api.State.StatusChanges.Add(new StatusChangeRecord { ClientID = 502, JobID = 2010, StatusID = status, UpdateDate = DateTime.UtcNow.AddHours(-hours) });
                }
            }
            await SignInAsync(app);
            // The panel starts with ten cards, however many changes it holds.
            await Until(() => Cards(app).Length == 10);

            var cards = await Ui(() => Cards(app).Select(c => c.StatusChange).ToList());
            // The cards must already be in newest-first order, and the newest is job 2009's.
            Assert.Equal(cards.OrderByDescending(c => c.UpdateDate).ToList(), cards);
            Assert.Equal((2009, 25), (cards[0].JobID, cards[0].StatusID));

            // Hiding the newest: gone from the panel, stored hidden, and still hidden after a pull reloads the panel.
            await Ui(() => ViewTree.Tap((View)Cards(app)[0].FindByName<Frame>("HideContainer").Content));
            await Until(() => StatusPanel(app).StatusChangeCount == 11 && Cards(app)[0].StatusChange.JobID == 2002);
            // After a pull the panel reloads from the server, yet the count stays at 11, so the
            // hidden flag kept in the local table wins over the reload.
            await Ui(() => Pull(app));
            await Until(() => !ViewTree.Find<RefreshView>(Home(app)).IsRefreshing);
            await Until(() => StatusPanel(app).StatusChangeCount == 11 && Cards(app)[0].StatusChange.JobID == 2002);
            Assert.Single(app.App.Data.JobStatusChangeTable.GetAllLocal(), c => c.IsHidden && c.JobID == 2009);

            // Show All, then Clear All hides every one.
            var stack = await Ui(() => StatusPanel(app).FindByName<CollapsableStack>("StatusChangesStack"));
            await Ui(() => ViewTree.Tap(stack.FindByName<Label>("ShowAllButton")));
            await Until(() => stack.FindByName<Label>("ClearAllButton").IsVisible);
            await Ui(() => ViewTree.Tap(stack.FindByName<Label>("ClearAllButton")));
            // Once every change is hidden, the whole status-change expander is hidden too.
            await Until(() => StatusPanel(app).StatusChangeCount == 0 && !Home(app).FindByName<RadExpander>("expanderItemStatusChangeNotifications").IsVisible);
            Assert.All(app.App.Data.JobStatusChangeTable.GetAllLocal(), c => Assert.True(c.IsHidden));
        }

        [Fact]
        public async Task ConfirmingThePendingJobConfirmsItOnTheServerAndOpensItsDetails()
        {
            await using var app = await SignedInAsync();
            await Until(() => PendingPanel(app).PendingConfirmationCount == 1);
            var panel = await Ui(() => PendingPanel(app));

            // The Confirm button is found by its text, and its bound view model shows that it
            // belongs to job 2004.
            var confirm = await Ui(() => ViewTree.Find<IconButton>(panel, b => b.Text == AppResources.ConfirmCapitalized));
            Assert.Equal(2004, ((ViewModels.WorkRequests.JobViewModel)confirm.BindingContext).Job.PourID);
            await Ui(() => ViewTree.Tap(confirm));
            // Nothing happens until the confirmation dialog is answered.
            await AnswerAsync<JobConfirmationDialog>(AppResources.Confirm);

            // Confirming opens the job's details, already shown as confirmed.
            await Until(() => Shown(app) is JobDetailsView details && Details(details).PourID == 2004 && Details(details).StatusIsConfirmed);
            lock (app.Api.State)
            {
                Assert.Equal("Confirmed", app.Api.State.Jobs.Single(j => j.PourID == 2004).JobStatus);
                Assert.Contains(app.Api.State.StatusChanges, c => c.JobID == 2004 && c.PrevStatusID == 60 && c.StatusID == 64);
            }
            // The local copy of the job and the panel's count change as well, not only the server.
            Assert.Equal("Confirmed", app.App.Data.JobTable.GetAllLocal().Single(j => j.PourID == 2004).JobStatus);
            Assert.Equal(0, await Ui(() => panel.PendingConfirmationCount));
        }

        [Fact]
        public async Task VerifyingJobLocationsWithTheJobsitesAndTheDevicesPosition()
        {
            await using var app = await StartAsync();
            lock (app.Api.State)
            {
                // Flagging job 2003 before sign-in makes the verify panel list two jobs, 2003 and
                // 2005.
                app.Api.State.Jobs.Single(j => j.PourID == 2003).IsVerifyRequested = true;
            }
            await SignInAsync(app);
            // The wait also covers jobsite 1002 reaching the local table, since the first
            // verification uses that user site.
            await Until(() => VerifyPanel(app).VerifyCount == 2 && app.App.Data.JobsiteTable.FindLocal(1002) != null);
            // LastKnownLocation is static, so the finally block resets it whether or not the test
            // passes.
            try
            {
                // Job 2005 (client site 3002, the user's site 1002, no coordinates): the jobsite's address is geocoded.
                await Ui(() => ViewTree.Tap(VerifyButton(app, 2005)));
                await AnswerAsync<JobsiteVerifyDialog>(AppResources.JobsiteLocationCapitalized);
                await AnswerAsync<JobsiteVerifyDialog>(AppResources.VerifyLocationCapitalized);
                await Until(() => Shown(app) is JobDetailsView details && Details(details).PourID == 2005);
                // The geocoded coordinates end up on job 2005 and on client site 3002.
                AssertVerified(app, 2005, 3002, 39.7601m, -89.6812m);
                lock (app.Api.State)
                {
                    var own = app.Api.State.Jobsites.Single(j => j.JobsiteID == 1002);
                    // The user's own jobsite 1002 gets the same coordinates and verify status 1,
                    // while job 2003 keeps its request.
                    Assert.Equal((39.7601m, -89.6812m, (byte)1), (own.Latitude, own.Longitude, own.VerifyStatus));
                    Assert.True(app.Api.State.Jobs.Single(j => j.PourID == 2003).IsVerifyRequested);
                }

                // Job 2003 (client site 3001): the device's position.
                Xamarin.Essentials.Geolocation.LastKnownLocation = new Xamarin.Essentials.Location(39.8001, -89.6433);
                await Ui(() => ((MainPage)AppStart.ShownPage(app.App)).SendBackButtonPressed());
                // Back on Home, the verify panel holds one job fewer.
                await Until(() => Shown(app) is HomeView && VerifyPanel(app).VerifyCount == 1);
                await Ui(() => ViewTree.Tap(VerifyButton(app, 2003)));
                await AnswerAsync<JobsiteVerifyDialog>(AppResources.YourCurrentLocationCapitalized);
                await Until(() => Shown(app) is JobDetailsView details && Details(details).PourID == 2003);
                AssertVerified(app, 2003, 3001, 39.8001m, -89.6433m);
                await Ui(() => ((MainPage)AppStart.ShownPage(app.App)).SendBackButtonPressed());
                await Until(() => Shown(app) is HomeView && VerifyPanel(app).VerifyCount == 0);
            }
            finally
            {
                Xamarin.Essentials.Geolocation.LastKnownLocation = null;
            }
        }

        [Fact]
        public async Task JobDetailsOfferConfirmAndVerifyOnlyWhenTheyApply()
        {
            await using var app = await SignedInAsync();
            await Until(() => PendingPanel(app).PendingConfirmationCount == 1 && VerifyPanel(app).VerifyCount == 1);
            try
            {
                // The awaiting job: Confirm only; confirming hides the actions.
                await Ui(() => ViewTree.Tap(ViewTree.Find<RSRFrame>(PendingPanel(app))));
                await Until(() => Shown(app) is JobDetailsView details && Details(details).PourID == 2004);
                // The tuple reads as action row shown, Confirm shown, Verify shown.
                Assert.Equal((true, true, false), await Ui(() => Actions(app)));
                await Ui(() => ViewTree.Tap(ActionButton(app, AppResources.ConfirmCapitalized)));
                await AnswerAsync<JobConfirmationDialog>(AppResources.Confirm);
                // After confirming, the whole action row is hidden.
                await Until(() => !Actions(app).Shown);
                lock (app.Api.State)
                {
                    Assert.Equal("Confirmed", app.Api.State.Jobs.Single(j => j.PourID == 2004).JobStatus);
                }

                // The job with a verification request: Verify only, with the device's position.
                await Ui(() => ((MainPage)AppStart.ShownPage(app.App)).SendBackButtonPressed());
                await Until(() => Shown(app) is HomeView);
                await Ui(() => ViewTree.Tap(ViewTree.Find<RSRFrame>(VerifyPanel(app))));
                await Until(() => Shown(app) is JobDetailsView details && Details(details).PourID == 2005);
                Assert.Equal((true, false, true), await Ui(() => Actions(app)));
                // The device position must be set before Verify is tapped, as the dialog's
                // current-location choice reads it.
                Xamarin.Essentials.Geolocation.LastKnownLocation = new Xamarin.Essentials.Location(39.7602, -89.6811);
                await Ui(() => ViewTree.Tap(ActionButton(app, AppResources.VerifyLocationCapitalized)));
                await AnswerAsync<JobsiteVerifyDialog>(AppResources.YourCurrentLocationCapitalized);
                // After verifying, the Verify button hides, and the job and site carry the
                // device's coordinates.
                await Until(() => !ActionButton(app, AppResources.VerifyLocationCapitalized).IsVisible);
                AssertVerified(app, 2005, 3002, 39.7602m, -89.6811m);

                // An active job: its card, no actions.
                await Ui(() => ((MainPage)AppStart.ShownPage(app.App)).SendBackButtonPressed());
                await Until(() => Shown(app) is HomeView);
                await Ui(() => ViewTree.Tap(ViewTree.Find<Label>(Home(app), l => l.Text == AppResources.TodaysRequests).Parent as View));
                // The wait lasts until the Today list has rows, since the tap below looks the row
                // up by its job.
                await Until(() => Shown(app) is JobListView list && list.FindByName<ListView>("ActiveListView").ItemsSource.Cast<object>().Any());
                await Ui(() => Tap(((JobListView)Shown(app)).FindByName<ListView>("ActiveListView"), 2002));
                await Until(() => Shown(app) is JobDetailsView details && Details(details).PourID == 2002);
                Assert.False(await Ui(() => Actions(app).Shown));
                // The card of a plain active job shows its site's name among its labels.
                Assert.Contains(await Ui(() => ViewTree.All(Shown(app)).OfType<Label>().Select(l => l.Text).ToList()), t => t == "Summit Yard");
            }
            finally
            {
                Xamarin.Essentials.Geolocation.LastKnownLocation = null;
            }
        }

        [Fact]
        public async Task CompletedJobDetailsShowDurationsYardsAndPayment()
        {
            await using var app = await SignedInAsync();
            // Three completed jobs must be loaded before their row is opened.
            await Until(() => Counts(app).Item3 == 3);
            await Ui(() => ViewTree.Tap(ViewTree.Find<Label>(Home(app), l => l.FormattedText?.ToString().StartsWith(AppResources.CompletedRequests) == true).Parent as View));
            await Until(() => Shown(app) is JobListView list && list.FindByName<ListView>("CompletedListView").ItemsSource.Cast<object>().Count() == 3);
            await Ui(() => Tap(((JobListView)Shown(app)).FindByName<ListView>("CompletedListView"), 2007));

            await Until(() => Shown(app) is CompletedJobDetailsView);
            // The display blocks are keyed by tooltip, and their text is trimmed; ToDictionary
            // throws if two blocks share a tooltip.
            var shown = await Ui(() => ViewTree.All(Shown(app)).OfType<IconWithTextDisplayBlock>().ToDictionary(b => b.TooltipText, b => b.Text?.Trim()));
            Assert.Equal("2007", shown[AppResources.FieldTooltip_JobID]);
            // Durations show as a number followed by the localized abbreviation, here 35 minutes
            // travelled and 4 hours on the job.
            Assert.Equal("35" + AppResources.Abbreviation_Minutes, shown[AppResources.FieldTooltip_DurationTraveled]);
            Assert.Equal("4" + AppResources.Abbreviation_Hours, shown[AppResources.FieldTooltip_DurationOnJob]);
            Assert.Equal(("70", "66"), (shown[AppResources.FieldTooltip_YardsEstimated], shown[AppResources.FieldTooltip_YardsPumped]));
            Assert.Equal(AppResources.PaymentIsPartial, shown[AppResources.FieldTooltip_PaymentStatus]);
            Assert.Equal(("$900.00", "$900.00", "$400.00"), (shown[AppResources.FieldTooltip_PaymentLineItems], shown[AppResources.FieldTooltip_PaymentTotal],
                shown[AppResources.FieldTooltip_OutstandingBalance]));

            await Ui(() => ((MainPage)AppStart.ShownPage(app.App)).SendBackButtonPressed());
            // Back returns to the list with the Completed tab still selected.
            await Until(() => Shown(app) is JobListView list && list.FindByName<TabViewItem>("CompletedTab").IsSelected);
        }

        [Fact]
        public async Task TappedNotificationsOpenHomeOnTheirPanel()
        {
            await using var app = await SignedInAsync();
            var service = ServiceContainer.Resolve<IRSRNotificationActionService>();
            foreach (var (action, panel) in new[] { ("RSR_JOB_STATUS_NOTIFICATION_CLICK", "expanderItemStatusChangeNotifications"),
                ("RSR_JOBSITE_VERIFICATION_NOTIFICATION_CLICK", "expanderItemVerifyJobLocationRequests"),
                ("RSR_JOB_CONFIRMATION_NOTIFICATION_CLICK", "expanderItemPendingJobConfirmationRequests") })
            {
                // The panel is collapsed through its header's command and another screen is opened
                // first, so only the notification can bring Home back with the panel expanded.
                await Ui(() =>
                {
                    // The panel closed, then another screen.
                    var expander = Home(app).FindByName<RadExpander>(panel);
                    if (expander.IsExpanded)
                    {
                        var header = ViewTree.Find<LongPressEnabledFrame>(expander);
                        header.TappedCommand.Execute(header.TappedParameter);
                    }
                    ViewTree.Tap(ViewTree.Find<RadBorder>(Main(app).FindByName<MenuView>("Menu"), b => (b.BindingContext as UITab)?.Label == AppResources.Sites));
                });
                await Until(() => Shown(app) is JobsitesView);

                // An unknown action must leave the shown screen unchanged.
                await Ui(() => service.TriggerAction("RSR_UNKNOWN_NOTIFICATION_CLICK"));
                Assert.IsType<JobsitesView>(await Ui(() => Shown(app)));
                await Ui(() => service.TriggerAction(action));
                await Until(() => Shown(app) is HomeView home && home.FindByName<RadExpander>(panel).IsExpanded);
            }
        }

        [Fact]
        public async Task SignInRegistersTheDeviceWithTheApiAndTheNotificationBackend()
        {
            await using var app = await SignedInAsync();
            // Registration runs in the background after sign-in, so the test polls until the
            // stub's user 1 holds the host's push token.
            await Until(() => { lock (app.Api.State) { return app.Api.State.Users.Single(u => u.UserID == 1).PushTokens.Contains("host-push-token"); } });
            lock (app.Api.State)
            {
                // Exactly one installation reaches the notification backend, and its pushChannel
                // property carries the same token; the name is matched without regard to case.
                var installation = Assert.Single(app.Api.State.Installations).Value;
                Assert.Equal("host-push-token", installation.EnumerateObject().Single(p => p.Name.Equals("pushChannel", StringComparison.OrdinalIgnoreCase)).Value.GetString());
            }
        }

        [Fact]
        public async Task SyncPassesPullServerDataResendQueuedRequestsOnceOnlineAndDropExpiredOnes()
        {
            await using var first = await SignedInAsync();
            var data = first.App.Data;
            // The timer's first passes: clients (with their forms), jobsites and their types, equipment, jobs.
            await Until(() => data.ServiceClientTable.GetAllLocal().Count == 2 && data.UiSettingTable.GetAllLocal().Any()
                && data.JobsiteTable.GetAllLocal().Select(j => j.JobsiteID).OrderBy(i => i).SequenceEqual(new[] { 1001, 1002 })
                && data.JobsiteTypeTable.GetAllLocal().Count == 4 && data.EquipmentSizeTable.GetAllLocal().Any(e => e.ID == 102)
                && data.JobTable.GetAllLocal().Count == 11);

            try
            {
                // Offline: one request waits to be resent, one draft is long past its date.
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
                // The resend request is dated three days ahead at 14:00 UTC, so it is not expired;
                // the draft is ten days past.
                var when = DateTime.UtcNow.Date.AddDays(3).AddHours(14);
                await Ui(() =>
                {
                    data.WorkRequestSyncTable.InsertItemLocal(Queued(WorkRequestSyncStatus.Resend, when));
                    data.WorkRequestSyncTable.InsertItemLocal(Queued(WorkRequestSyncStatus.Draft, DateTime.UtcNow.Date.AddDays(-10)));
                });
                // The first app sleeps, and a second starts on the same data folder with its own
                // stub.
                await first.SleepAsync();

                await using var second = await StartAsync(sameDataAs: first);
                // Both queued rows are still there when the second app starts; they are handled
                // only once it is online.
                Assert.Equal(2, second.App.Data.WorkRequestSyncTable.Count());
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
                await Until(() =>
                {
                    lock (second.Api.State)
                    {
                        // The stub must receive a new job above the seeded PourIDs for client 501
                        // at site 1001, and every local row left must have the SendSuccess status.
                        return second.Api.State.Jobs.Any(j => j.PourID > 2011 && j.ClientID == 501 && j.RequestSiteID == 1001)
                            && second.App.Data.WorkRequestSyncTable.GetAllLocal().All(r => r.LocalStatus == WorkRequestSyncStatus.SendSuccess);
                    }
                });
            }
            finally
            {
                // The connectivity is static, so it is restored even if the test fails.
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
            }
        }

        // The status-change panel rests on these two rules.
        [Theory]
        [InlineData(new[] { 60, 60 }, new[] { 5, 5 }, new[] { 1 })]            // one status sent twice at the same time: shown once
        [InlineData(new[] { 60, 60, 64 }, new[] { 5, 4, 3 }, new[] { 1, 2 })]  // a repeated status: the later one stays
        [InlineData(new[] { 60, 64, 60 }, new[] { 5, 4, 3 }, new[] { 0, 1, 2 })] // a status that comes back later is news
        public async Task ConsecutiveRepeatsOfAStatusShowOnce(int[] statuses, int[] hoursAgo, int[] kept)
        {
            await using var app = await StartAsync();
            var now = DateTime.UtcNow;
            // All changes belong to client 501's job 2003. The rule edits the list in place, and
            // the expected list picks the kept items out of the same objects: for 60, 60, 64 at 5,
            // 4 and 3 h ago, the earlier 60 goes and items 1 and 2 stay.
            var changes = statuses.Select((status, i) => Change(501, 2003, status, now.AddHours(-hoursAgo[i]))).ToList();
            var expected = kept.Select(i => changes[i]).ToList();
            await Ui(() => new ViewModels.Home.StatusChangeViewModel(app.App.Data).RemoveConsecutiveDuplicateStatusChanges(changes));
            Assert.Equal(expected, changes);
        }

        [Theory]
        [InlineData(999)] // an emergency job converted to a regular one: its earlier changes go
        [InlineData(1)]   // a job created again: its earlier changes go
        public async Task ASpecialStatusClearsOnlyThatClientsHistoryOfTheJob(int special)
        {
            await using var app = await StartAsync();
            var table = app.App.Data.JobStatusChangeTable;
            var earlier = DateTime.UtcNow.AddHours(-3);
            await Ui(() =>
            {
                // PourIDs are numbered per client: 501's job 7 and 502's job 7 are two jobs.
                table.MergeStatusChanges(new List<Dto.JobStatusChangeDto> { Change(501, 7, 60, earlier), Change(502, 7, 60, earlier) }, 1);
                // The second merge repeats both earlier changes and adds the special status for
                // client 501 only, an hour later.
                table.MergeStatusChanges(new List<Dto.JobStatusChangeDto> { Change(501, 7, 60, earlier), Change(502, 7, 60, earlier), Change(501, 7, special, earlier.AddHours(1)) }, 1);
            });
            var left = table.GetAllLocalByUserID(1);
            Assert.DoesNotContain(left, c => c.ClientID == 501 && c.StatusID == 60);
            // Client 502's job 7 keeps its change, because the special status clears history only
            // for the same client and job.
            Assert.Single(left, c => c.ClientID == 502 && c.JobID == 7 && c.StatusID == 60);
        }

        /// <summary>
        /// UserID 1 matches the user that GetAllLocalByUserID(1) reads back.
        /// </summary>
        private static Dto.JobStatusChangeDto Change(int clientId, int jobId, int status, DateTime updateUtc) =>
            new Dto.JobStatusChangeDto { ClientID = clientId, JobID = jobId, StatusID = status, UpdateDate = updateUtc, UserID = 1 };

        /// <summary>
        /// A complete request for client 501 at user site 1001; date and time are both given as the
        /// string form of the same UTC time.
        /// </summary>
        private static WorkRequestSync Queued(int status, DateTime jobDateUtc) => new WorkRequestSync
        {
            LocalServiceClientID = 501, LocalServiceClientContractorID = 7001, LocalStatus = status, CustomerID = "7001", SiteSource = "user",
            UserSiteID = "1001", LocalJobsiteID = 1001, JobDate = jobDateUtc.ToString(), JobTime = jobDateUtc.ToString(), JobTypeID = "1",
            SizeRequestID = "102", EstimatedVolume = "25", IsPowerLinePresent = "false"
        };

        private static Job Details(JobDetailsView details) => ((ViewModels.WorkRequests.JobViewModel)details.BindingContext).Job;

        /// <summary>Whether the details' action row shows, and its Confirm and Verify buttons.</summary>
        private static (bool Shown, bool Confirm, bool Verify) Actions(AppFixture app) =>
            (Shown(app).FindByName<StackLayout>("ActionsContainer").IsVisible, ActionButton(app, AppResources.ConfirmCapitalized).IsVisible,
             ActionButton(app, AppResources.VerifyLocationCapitalized).IsVisible);

        /// <summary>
        /// The button is matched by its TextLabel inside the ActionsContainer of the shown details.
        /// </summary>
        private static IconInCircle ActionButton(AppFixture app, string text) =>
            ViewTree.Find<IconInCircle>(Shown(app).FindByName<StackLayout>("ActionsContainer"), b => b.TextLabel == text);

        private static JobVerifyLocationRequestsView VerifyPanel(AppFixture app) => Home(app).FindByName<JobVerifyLocationRequestsView>("jobVerifyLocationRequestsView");

        /// <summary>
        /// The panel button is found by the job bound to it.
        /// </summary>
        private static IconButton VerifyButton(AppFixture app, int pourId) =>
            ViewTree.Find<IconButton>(VerifyPanel(app), b => (b.BindingContext as ViewModels.WorkRequests.JobViewModel)?.Job.PourID == pourId);

        /// <summary>Waits for the dialog, then presses its button with this text.</summary>
        private static async Task AnswerAsync<TDialog>(string button) where TDialog : Page
        {
            // Waits until a dialog of that type shows a visible button with this text, then clicks
            // it through IButtonController on the last such dialog in the popup stack, the one on
            // top.
            await Until(() => PopupNavigation.Instance.PopupStack.OfType<TDialog>().Any(d => ViewTree.All(d).OfType<Button>().Any(b => b.Text == button && IsShown(b))));
            await Ui(() => ((IButtonController)ViewTree.All(PopupNavigation.Instance.PopupStack.OfType<TDialog>().Last()).OfType<Button>()
                .First(b => b.Text == button && IsShown(b))).SendClicked());
        }

        /// <summary>
        /// A view counts as shown only if it and each VisualElement above it are visible; the
        /// recursion stops at the first parent that is not a VisualElement. This skips buttons that
        /// belong to hidden steps of a dialog.
        /// </summary>
        private static bool IsShown(VisualElement view) => view.IsVisible && (view.Parent as VisualElement == null || IsShown((VisualElement)view.Parent));

        /// <summary>A tap on the list's row for this job, as the renderer reports it.</summary>
        private static void Tap(ListView list, int pourId)
        {
            var rows = list.ItemsSource.Cast<ViewModels.WorkRequests.JobViewModel>().ToList();
            // The row is given by its index in ItemsSource; FindIndex yields −1 if no row has the
            // job.
            list.NotifyRowTapped(rows.FindIndex(r => r.Job.PourID == pourId), null);
        }

        /// <summary>
        /// Checks that the server's job, the server's client site and the local job all hold verify
        /// status 1 and the given coordinates, and that the job's verification request is cleared.
        /// </summary>
        private static void AssertVerified(AppFixture app, int pourId, int jobsiteId, decimal latitude, decimal longitude)
        {
            lock (app.Api.State)
            {
                var job = app.Api.State.Jobs.Single(j => j.PourID == pourId);
                Assert.Equal((jobsiteId, (byte)1, false, latitude, longitude), (job.JobsiteID, job.VerifyStatus, job.IsVerifyRequested, job.Latitude, job.Longitude));
                var site = app.Api.State.ClientSites.Single(c => c.JobsiteID == jobsiteId);
                Assert.Equal(((byte)1, latitude, longitude), (site.VerifyStatus, site.Latitude, site.Longitude));
            }
            var local = app.App.Data.JobTable.GetAllLocal().Single(j => j.PourID == pourId);
            Assert.Equal(((byte)1, false, latitude, longitude), (local.VerifyStatus, local.IsVerifyRequested, local.Latitude, local.Longitude));
        }

        private static async Task<AppFixture> SignedInAsync()
        {
            var app = await StartAsync();
            await SignInAsync(app);
            return app;
        }

        private static async Task SignInAsync(AppFixture app)
        {
            await StartTests.SignInAsync(app);
            // Sign-in counts as finished only once the MainPage is shown.
            await Until(() => AppStart.ShownPage(app.App) is MainPage);
        }

        private static MainContentView Main(AppFixture app) => ((MainPage)AppStart.ShownPage(app.App)).FindByName<MainContentView>("MainContent");

        /// <summary>The screen shown: the top overlay, else the one in the main area.</summary>
        private static RSRScreenContentView Shown(AppFixture app) =>
            Main(app).FindByName<Grid>("FullScreenHolder").Children.OfType<RSRScreenContentView>().LastOrDefault()
            ?? Main(app).FindByName<Grid>("Holder").Children.OfType<RSRScreenContentView>().Single();

        /// <summary>
        /// The cast throws if Home is not the shown screen.
        /// </summary>
        private static HomeView Home(AppFixture app) => (HomeView)Shown(app);

        private static (int, int, int) Counts(AppFixture app)
        {
            // The counts are read from the view model bound to the work-requests view, as (today,
            // tomorrow, completed).
            var counts = Home(app).FindByName<WorkRequestsView>("workRequestsView").BindingContext as ViewModels.Home.WorkRequestsViewModel;
            return (counts.TodayCount, counts.TomorrowCount, counts.CompletedCount);
        }

        /// <summary>A pull on Home's list, as the renderer reports it.</summary>
        private static void Pull(AppFixture app) =>
            ((IElementController)ViewTree.Find<RefreshView>(Home(app))).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);

        private static PendingConfirmationView PendingPanel(AppFixture app) => Home(app).FindByName<PendingConfirmationView>("pendingConfirmationView");

        private static StatusChangesView StatusPanel(AppFixture app) => Home(app).FindByName<StatusChangesView>("viewStatusChange");

        private static StatusChangeView[] Cards(AppFixture app) =>
            StatusPanel(app).FindByName<CollapsableStack>("StatusChangesStack").FindByName<StackLayout>("CollectionContainer").Children.OfType<StatusChangeView>().ToArray();
    }
}
