/*
 * Drives the app's real views from sign-in onward. Tests locate controls through ViewTree, tap or
 * set them, and then wait with Until for view models to finish, because navigation, loading and
 * syncing finish after the tap returns. Helpers build on each other: OpenRequestsAsync signs in
 * and waits for the first pull to end, NewRequestFromPlusAsync and WizardReadyAsync open the
 * wizard, FillRequiredAsync enters a valid request, and SaveThenSendAsync taps the one header
 * action as Save and then as Send. The rule tests skip the UI: they build WorkRequestField lists
 * from UiSetting objects and run UpdateFlags over each field the way the wizard does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ApiStub;
using RapidServiceRequest.Common;
using RapidServiceRequest.Droid;
using RapidServiceRequest.Models;
using RapidServiceRequest.ViewModels.Dialogs;
using RapidServiceRequest.ViewModels.Jobsites;
using RapidServiceRequest.ViewModels.WorkRequests;
using RapidServiceRequest.Views;
using RapidServiceRequest.Views.AutoSuggest;
using RapidServiceRequest.Views.Controls;
using RapidServiceRequest.Views.Dialogs;
using RapidServiceRequest.Views.Equipment;
using RapidServiceRequest.Views.Jobsites;
using RapidServiceRequest.Views.ServiceClients;
using RapidServiceRequest.Views.WorkRequests;
using Rg.Plugins.Popup.Services;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static RapidServiceRequest.Tests.AppFixture;

namespace RapidServiceRequest.Tests
{
    // The Requests list and the work-request wizard, from the app's start with alice signed in.
    public class RequestJobsTests
    {
        [Fact]
        public async Task RequestsListShowsCountedTabsRefreshesAndOpensTheRightScreen()
        {
            await using var app = await StartAsync();
            var list = await OpenRequestsAsync(app);
            var vm = await Ui(() => (JobListViewModel)list.BindingContext);
            // These counts come from the seeded jobs on the server; the wait covers the jobs pull
            // that fills the list after it opens.
            await Until(() => vm.UpcomingCount == 4 && vm.CompletedCount == 3 && vm.PendingCount == 1);
            // Each tab header holds a CountLabel, and its TagText must show the view model's count
            // in the tab order Active, Upcoming, Completed, Pending.
            Assert.Equal(new[] { "2", "4", "3", "1" }, await Ui(() => new[] { "ActiveTab", "UpcomingTab", "CompletedTab", "PendingTab" }
                .Select(t => ViewTree.Find<CountLabel>(list.FindByName<TabViewItem>(t).Header).TagText).ToArray()));
            // The second label of each Active row holds the service client's name, in list order.
            Assert.Equal(new[] { "Valley Pump Co", "Summit Concrete Pumping" }, await Ui(() => RowTexts(list, "ActiveListView").Select(r => r[1]).ToArray()));
            Assert.Contains("Main Street Tower", await Ui(() => RowTexts(list, "PendingListView").Single()));

            // Pull to refresh brings a job the server has since started.
            lock (app.Api.State)
            {
                // Job 2003 moves from Upcoming to Active on the server, so after the refresh
                // Active goes from 2 to 3 and Upcoming from 4 to 3.
                var started = app.Api.State.Jobs.Single(j => j.PourID == 2003);
                (started.RequestStatus, started.JobStatus) = ("Active", "In Route");
            }
            await Ui(() => list.FindByName<RSRListView>("ActiveListView").BeginRefresh());
            // The wait also requires IsRefreshing to be false, so the taps that follow act on the
            // refreshed rows.
            await Until(() => vm.ActiveCount == 3 && vm.UpcomingCount == 3 && !list.FindByName<RSRListView>("ActiveListView").IsRefreshing);

            // Rows open job details, completed details, and a server job of the Pending tab its details.
            await TapRowAsync(list, "ActiveListView", r => ((JobViewModel)r).Job.PourID == 2003);
            await Until(() => Shown<JobDetailsView>(app) is JobDetailsView d && ((JobViewModel)d.BindingContext).Job?.PourID == 2003);
            await BackAsync(app, list);
            await TapRowAsync(list, "CompletedListView", r => ((JobViewModel)r).Job.PourID == 2007);
            await Until(() => Shown<CompletedJobDetailsView>(app) is CompletedJobDetailsView d && ((JobViewModel)d.BindingContext).Job?.PourID == 2007);
            await BackAsync(app, list);
            // The Pending tab mixes server jobs with local drafts; a row whose OriginalRecord is a
            // Job opens the ordinary job details, here for job 2001.
            await TapRowAsync(list, "PendingListView", r => ((PendingRequestViewModel)r).OriginalRecord is Job);
            await Until(() => Shown<JobDetailsView>(app) is JobDetailsView d && ((JobViewModel)d.BindingContext).Job?.PourID == 2001);
        }

        [Fact]
        public async Task WizardFieldsTakeValuesAndRulesKeepSaveDisabledUntilValid()
        {
            await using var app = await StartAsync();
            var wizard = await NewRequestFromPlusAsync(app, await OpenRequestsAsync(app));
            var vm = await Ui(() => (WorkRequestWizardViewModel)wizard.BindingContext);
            // Looks a field up by its setting name; Single throws if the form has no field of that
            // name or more than one.
            WorkRequestField F(string name) => vm.Fields.Single(f => f.UiSetting.Name == name);

            // List fields through AutoSuggest, their lists from the server; the supplier list is enabled by the jobsite.
            Assert.False(await Ui(() => F("MaterialSupplierID").IsActive));
            // Picking one of the user's jobsites activates the supplier field. The wait on IsBusy
            // lets the work the pick starts finish before the next step.
            await PickAsync(app, wizard, F("UserSiteID"), "Lakeview Homes Lot 7");
            await Until(() => F("MaterialSupplierID").IsActive && !vm.IsBusy);

            // Option group: a show rule swaps the user's jobsite for the client's, and the hidden one loses its value.
            await Ui(() => ViewTree.Find<RadioButton>(Row(wizard, F("SiteSource")), r => (string)r.Content == "A site the service client keeps").IsChecked = true);
            // Choosing the client's jobsite hides UserSiteID and clears its value, and shows
            // JobsiteID in its place.
            await Until(() => !F("UserSiteID").IsVisible && F("UserSiteID").Value == null && F("JobsiteID").IsVisible && !vm.IsBusy);
            // The row view follows the field's IsVisible, so the hidden field's row is hidden too.
            Assert.False(await Ui(() => Row(wizard, F("UserSiteID")).IsVisible));
            await Ui(() => ViewTree.Find<RadioButton>(Row(wizard, F("SiteSource")), r => (string)r.Content == "One of my jobsites").IsChecked = true);
            await Until(() => F("UserSiteID").IsVisible && !F("JobsiteID").IsVisible && !vm.IsBusy);
            await PickAsync(app, wizard, F("UserSiteID"), "Main Street Tower");
            await Until(() => F("MaterialSupplierID").IsActive && !vm.IsBusy);
            Assert.Equal(new[] { "Ready Rock Concrete", "Granite Mix Co.", "CityCrete" },
                await Ui(() => F("MaterialSupplierID").UiSetting.SelectionValues.Select(v => v.Value).ToArray()));   // the jobsite's city
            await PickAsync(app, wizard, F("MaterialSupplierID"), "Granite Mix Co.");
            await PickAsync(app, wizard, F("JobTypeID"), "Wall");
            await PickAsync(app, wizard, F("SizeRequestID"), "32 m Boom");
            // This picks a maximum size smaller than the requested 32 m size, which sets up the
            // cross-field error on MaxSize checked below.
            await PickAsync(app, wizard, F("MaxSize"), "28 m Boom");

            // Date, time, switch and entries.
            var day = DateTime.Today.AddDays(5);
            // Values go through the controls rather than the fields, so the controls' bindings
            // carry them into the field values.
            await Ui(() =>
            {
                ViewTree.Find<DatePicker>(Row(wizard, F("JobDate"))).Date = day;
                ViewTree.Find<TimePicker>(Row(wizard, F("JobTime"))).Time = new TimeSpan(9, 30, 0);
                ViewTree.Find<Switch>(Row(wizard, F("IsPowerLinePresent"))).IsToggled = true;
                // A volume of 0 fails the lower bound and a 21-character PO number fails the
                // length rule, while the job name is valid.
                Entry(wizard, F("EstimatedVolume")).Text = "0";
                Entry(wizard, F("PONumber")).Text = new string('9', 21);
                Entry(wizard, F("JobName")).Text = "Level 3 slab";
            });

            // Bound, cross-field and length errors show under their fields and keep Save disabled.
            await Until(() => ErrorShown(wizard, F("EstimatedVolume")) && ErrorShown(wizard, F("MaxSize")) && ErrorShown(wizard, F("PONumber")));
            Assert.False(await Ui(() => ErrorShown(wizard, F("JobName"))));
            // 600 fails the upper bound, and the empty text below still shows an error, so the
            // volume must lie strictly between these values and cannot be blank.
            await Ui(() => Entry(wizard, F("EstimatedVolume")).Text = "600");
            Assert.True(await Ui(() => ErrorShown(wizard, F("EstimatedVolume"))));
            await Ui(() => Entry(wizard, F("EstimatedVolume")).Text = "");
            Assert.True(await Ui(() => ErrorShown(wizard, F("EstimatedVolume"))));
            // With errors present, Save is dimmed and not flagged as enabled, and tapping it
            // anyway stores no request.
            Assert.False(await SaveEnabledAsync(app));
            await Ui(() => TapHeaderAction(app));
            Assert.Empty(app.App.Data.WorkRequestSyncTable.GetAllLocal());

            // A maximum equal to the requested size satisfies the cross-field rule, and 40 lies
            // inside the volume range.
            await PickAsync(app, wizard, F("MaxSize"), "32 m Boom");
            await Ui(() =>
            {
                Entry(wizard, F("EstimatedVolume")).Text = "40";
                Entry(wizard, F("PONumber")).Text = "PO-77";
            });
            await Until(() => vm.IsFormValid && !ErrorShown(wizard, F("MaxSize")) && !ErrorShown(wizard, F("EstimatedVolume")));
            Assert.True(await SaveEnabledAsync(app));
            // The preview text of a toggled switch field is Yes.
            Assert.Equal("Yes", await Ui(() => F("IsPowerLinePresent").EditValuePreview));
            // Date and time are separate DateTime values: the date part of one plus the time of
            // day of the other gives the chosen day at 9:30.
            Assert.Equal(new DateTime(day.Year, day.Month, day.Day, 9, 30, 0), await Ui(() => ((DateTime)F("JobDate").Value).Date + ((DateTime)F("JobTime").Value).TimeOfDay));

            // Another client, after confirming that the changes go, reloads that client's form.
            await Ui(() => ViewTree.Tap(wizard.FindByName<IconInCircle>("ChangeServiceClientButtonContainer")));
            // The change-client button opens AutoSuggest with the clients; confirming the dialog
            // that follows discards the entered values.
            await Until(() => Shown<AutoSuggestView>(app) != null);
            await Ui(() => ChooseInAutoSuggest(app, "Valley Pump Co"));
            await AnswerConfirmationAsync(true);
            // The wait requires the form to be rebuilt for client 502 and the edit record
            // reassigned to it, not just the client swapped.
            await Until(() => vm.ServiceClient.ServiceClientID == 502 && !vm.IsBusy && vm.Fields.Count > 0 && vm.EditRecord.LocalServiceClientID == 502);
            await Ui(() => ViewTree.Find<RadioButton>(Row(wizard, F("SiteSource")), r => (string)r.Content == "A site the service client keeps").IsChecked = true);
            await Until(() => F("JobsiteID").IsVisible);
            // The rebuilt form lists the new client's jobsites, of which there is one.
            Assert.Equal(new[] { "Riverside Plaza" }, await Ui(() => F("JobsiteID").UiSetting.SelectionValues.Select(v => v.Value).ToArray()));
        }

        [Fact]
        public async Task SaveStoresADraftAndShowsTheSummary()
        {
            await using var app = await StartAsync();
            var wizard = await NewRequestFromPlusAsync(app, await OpenRequestsAsync(app));
            await FillRequiredAsync(app, wizard);
            await Ui(() => TapHeaderAction(app));
            // Saving moves the wizard to its Summary tab; the wait on IsBusy lets the save finish
            // before the store is read.
            await Until(() => Shown<WorkRequestWizardSummaryTabView>(app) != null && !((WorkRequestWizardViewModel)wizard.BindingContext).IsBusy);

            // One save leaves exactly one local row, still a Draft because nothing has been sent.
            var row = Assert.Single(app.App.Data.WorkRequestSyncTable.GetAllLocal());
            Assert.Equal(WorkRequestSyncStatus.Draft, row.LocalStatus);
            // The chosen user site 1001 is stored both as LocalJobsiteID and as UserSiteID, and
            // the primary client 501 brings its contractor ID 7001.
            Assert.Equal((501, 7001, 1001), (row.LocalServiceClientID, row.LocalServiceClientContractorID, row.LocalJobsiteID));
            // Field values are stored as strings under their setting names, and the site's display
            // name is stored beside the ID.
            Assert.Equal(("1001", "1", "101", "25", "PO-1", "Main Street Tower"), (row.UserSiteID, row.JobTypeID, row.SizeRequestID, row.EstimatedVolume, row.PONumber, row.LocalSelectedSiteName));
            var summary = await Ui(() => ViewTree.All(Shown<WorkRequestWizardSummaryTabView>(app)).OfType<IconWithTextDisplayBlock>().Select(b => b.Label + "=" + b.Text).ToList());
            // Required fields show their label with a trailing asterisk in the summary, and each
            // entry is checked here as label=text.
            Assert.Contains("My jobsite *=Main Street Tower", summary);
            Assert.Contains("Type of pour *=Slab", summary);
            Assert.Contains("Pump size *=28 m Boom", summary);
            Assert.Contains("PO number=PO-1", summary);
            // After the save the header action becomes Send.
            Assert.True(await Ui(() => MainView(app).HeaderFlags.HasFlag(UIHeaderFlags.ActionSend)));
        }

        [Fact]
        public async Task SendOnlineCreatesTheJobAndTheListShowsItAfterThePull()
        {
            await using var app = await StartAsync();
            var wizard = await NewRequestFromPlusAsync(app, await OpenRequestsAsync(app));
            await FillRequiredAsync(app, wizard);
            await SaveThenSendAsync(app);

            // A successful send closes the wizard, opens the list on its Pending tab and puts a
            // toast with the success text on the popup stack.
            await Until(() => Shown<WorkRequestWizardView>(app) == null && Shown<JobListView>(app) is JobListView l && l.FindByName<TabViewItem>("PendingTab").IsSelected
                && PopupNavigation.Instance.PopupStack.OfType<ToastDialog>().Any(t => ViewTree.All(t).OfType<Label>().Any(l => l.Text == Resx.AppResources.RequestSendSuccess)));
            var list = await Ui(() => Shown<JobListView>(app));
            JobRecord job;
            lock (app.Api.State)
                job = app.Api.State.Jobs.Single(j => j.PourID > 2011);
            // Single proves that the server now has exactly one job with an ID above 2011, and it
            // carries the values FillRequiredAsync entered.
            Assert.Equal(("Main Street Tower", 25m, "28 m Boom", "Pending"), (job.JobsiteName, job.YardsEstimated, job.EqMinSize, job.RequestStatus));
            // FillRequiredAsync chose today plus 4 days at 7:45, which is 7.75 hours after
            // midnight.
            Assert.Equal(DateTime.Today.AddDays(4).AddHours(7.75), job.JobTimeClient);
            // The record keeps the job's id until the next jobs pull lists the job; then it is gone.
            var vm = await Ui(() => (JobListViewModel)list.BindingContext);
            await Until(() => vm.PendingJobs.Any(p => (p.OriginalRecord as Job)?.PourID == job.PourID) && app.App.Data.WorkRequestSyncTable.GetAllLocal().Count == 0);
        }

        [Fact]
        public async Task SendOfflineQueuesTheRequestAndTheSyncSendsItOnceOnline()
        {
            await using var app = await StartAsync();
            var wizard = await NewRequestFromPlusAsync(app, await OpenRequestsAsync(app));
            await FillRequiredAsync(app, wizard);
            var queued = await SendOfflineAsync(app);
            // Without a network the row is kept with Resend status, and the server has no new job.
            Assert.Equal(WorkRequestSyncStatus.Resend, queued.LocalStatus);
            lock (app.Api.State)
                Assert.DoesNotContain(app.Api.State.Jobs, j => j.PourID > 2011);

            // Online again, the sync of the next start sends it, and the next pull lists the server's job.
            await app.SleepAsync();
            // The fixture sleeps the first app, and the second start reuses its data, so the sync
            // run at start finds the queued row while the network is back.
            await using var again = await StartAsync(sameDataAs: app);
            // The wait reads the first app's table; the row stays after a successful send with
            // SendSuccess until a jobs pull lists the job.
            await Until(() => app.App.Data.WorkRequestSyncTable.GetAllLocal().SingleOrDefault()?.LocalStatus == WorkRequestSyncStatus.SendSuccess);
            JobRecord job;
            lock (app.Api.State)
                job = app.Api.State.Jobs.Single(j => j.PourID > 2011);
            // LocalReceivedID holds the PourID the server gave the new job.
            Assert.Equal(job.PourID, again.App.Data.WorkRequestSyncTable.GetAllLocal().Single().LocalReceivedID);
            Assert.Equal((25m, "Main Street Tower"), (job.YardsEstimated, job.JobsiteName));
            await Ui(() => TapMenu(again, Resx.AppResources.Requests));
            await Until(() => Shown<JobListView>(again) is JobListView l && !((JobListViewModel)l.BindingContext).IsBusy);
            var list = await Ui(() => Shown<JobListView>(again));
            // A refresh pulls the jobs, after which the server job appears among the Pending rows
            // and the sent draft row is gone.
            await Ui(() => list.FindByName<RSRListView>("PendingListView").BeginRefresh());
            await Until(() => ((JobListViewModel)list.BindingContext).PendingJobs.Any(p => (p.OriginalRecord as Job)?.PourID == job.PourID)
                && !((JobListViewModel)list.BindingContext).PendingJobs.Any(p => p.OriginalRecord is WorkRequestSync));
        }

        [Fact]
        public async Task SwipeDeletesASavedDraftButNotAServerJobAndTheCounterFollows()
        {
            await using var app = await StartAsync();
            var list = await OpenRequestsAsync(app);
            // The seeded Pending job plus the new draft gives 2 on both the view model and the tab
            // counter.
            await SaveDraftAsync(app, list);
            var vm = await Ui(() => (JobListViewModel)list.BindingContext);
            await Until(() => vm.PendingCount == 2 && PendingCounter(list) == "2");

            // Rows of server jobs have their swipe disabled, so only drafts can be deleted this
            // way.
            Assert.False(await Ui(() => PendingSwipe(list, p => p.OriginalRecord is Job).IsEnabled));
            // The first left swipe item is the delete, invoked directly; the confirmation dialog
            // must be answered before anything is removed.
            await Ui(() => ((ISwipeItem)PendingSwipe(list, p => p.OriginalRecord is WorkRequestSync).LeftItems[0]).OnInvoked());
            await AnswerConfirmationAsync(true);
            await Until(() => vm.PendingCount == 1 && !vm.PendingJobs.Any(p => p.OriginalRecord is WorkRequestSync));
            Assert.Equal("1", await Ui(() => PendingCounter(list)));
            // The delete removes the draft from the local store as well as from the list.
            Assert.Empty(app.App.Data.WorkRequestSyncTable.GetAllLocal());
        }

        [Fact]
        public async Task SavedDraftsAreListedAsDraftsReopenWithTheirValuesAndOneIsSent()
        {
            await using var app = await StartAsync();
            var list = await OpenRequestsAsync(app);
            await SaveDraftAsync(app, list);
            // The second draft uses a jobsite the service client keeps, so with the seeded job and
            // the first draft the count becomes 3.
            await SaveDraftAsync(app, list, "Summit Yard");
            var listVm = await Ui(() => (JobListViewModel)list.BindingContext);
            await Until(() => listVm.PendingCount == 3 && PendingCounter(list) == "3");

            // The service client's site reopens on Details with its values, and is sent from there.
            var (wizard, vm) = await ReopenDraftAsync(app, list, w => w.LocalJobsiteID == null);
            // The client-site draft is the one with no LocalJobsiteID; the check covers the
            // selected jobsite text, the decimal volume 25 and the PO entry's text.
            Assert.Equal(("Summit Yard", 25m, "PO-1"), await Ui(() => (((WorkRequestFieldListSelection)Field(vm, "JobsiteID")).ValueObject?.Value, (decimal)Field(vm, "EstimatedVolume").Value, Entry(wizard, Field(vm, "PONumber")).Text)));
            await SaveThenSendAsync(app);
            await Until(() => Shown<WorkRequestWizardView>(app) == null && Shown<JobListView>(app) != null);
            // Only the reopened draft was sent, so exactly one new job exists and it has that
            // draft's site.
            lock (app.Api.State)
                Assert.Equal(("Summit Yard", 25m), app.Api.State.Jobs.Where(j => j.PourID > 2011).Select(j => (j.JobsiteName, j.YardsEstimated)).Single());

            // Her own site's draft reopens with its values.
            (wizard, vm) = await ReopenDraftAsync(app, await Ui(() => Shown<JobListView>(app)), w => w.LocalJobsiteID == 1001);
            // The draft for the user's own site is the one whose LocalJobsiteID is 1001, and that
            // ID comes back as the UserSiteID value.
            Assert.Equal((1001, 25m, "PO-1"), await Ui(() => ((int)Field(vm, "UserSiteID").Value, (decimal)Field(vm, "EstimatedVolume").Value, Entry(wizard, Field(vm, "PONumber")).Text)));
        }

        [Theory]
        [InlineData("plus")]
        [InlineData("plus without a client")]
        [InlineData("jobsite")]
        [InlineData("equipment size")]
        [InlineData("equipment detail client")]
        [InlineData("client detail")]
        public async Task NewRequestOpensForTheRightClientPrefilledFromWhereItStarts(string from)
        {
            await using var app = await StartAsync();
            // The second test user's plus opens the client list instead of the wizard, and the
            // test ends there.
            if (from == "plus without a client")
            {
                var bobs = await OpenRequestsAsync(app, "bob@example.com", "Bob#2024x");
                await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(bobs, i => i.Icon == "add")));
                await Until(() => Shown<ScListView>(app) != null);
                Assert.Null(await Ui(() => Shown<WorkRequestWizardView>(app)));
                return;
            }
            // Unless a case overrides it, the wizard is expected for the primary client 501 with
            // no site or size preset.
            var list = await OpenRequestsAsync(app);
            (int client, int? site, string size) expected = (501, null, null);
            switch (from)
            {
                case "plus":
                    await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(list, i => i.Icon == "add")));
                    break;
                case "jobsite":
                    // Starting from a jobsite's detail presets that jobsite, ID 1002, as the user
                    // site.
                    await OpenJobsiteAsync(app, "Lakeview Homes Lot 7");
                    await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(Shown<JobsiteDetailView>(app), i => i.Icon == "playlist_add")));
                    expected = (501, 1002, null);
                    break;
                case "equipment size":
                    // 28 m Boom is offered by both clients: the user picks one.
                    await Ui(() => TapMenu(app, Resx.AppResources.Equipment));
                    // Each size row has a playlist_add icon label bound to its EquipmentSize; the
                    // wait finds the one for the 28 m boom.
                    await Until(() => Shown<EquipmentView>(app) is View v && ViewTree.All(v).OfType<Label>().Any(l => l.Text == "playlist_add" && (l.BindingContext as EquipmentSize)?.Name == "28 m Boom"));
                    await Ui(() => ViewTree.Tap(ViewTree.Find<Label>(Shown<EquipmentView>(app), l => l.Text == "playlist_add" && (l.BindingContext as EquipmentSize)?.Name == "28 m Boom")));
                    await Until(() => Shown<AutoSuggestView>(app) != null);
                    // Both clients offer this size, so AutoSuggest asks for the client, and the
                    // choice here is client 501.
                    await Ui(() => ChooseInAutoSuggest(app, "Summit Concrete Pumping"));
                    expected = (501, null, "28 m Boom");
                    break;
                case "equipment detail client":
                    await Ui(() => TapMenu(app, Resx.AppResources.Equipment));
                    await Until(() => Shown<EquipmentView>(app) is View v && ViewTree.All(v).OfType<Label>().Any(l => l.Text == "28 m Boom"));
                    // The tap goes to the ancestor four levels above the size label, not to the
                    // label itself, to open the equipment detail.
                    await Ui(() => ViewTree.Tap((View)ViewTree.Find<Label>(Shown<EquipmentView>(app), l => l.Text == "28 m Boom").Parent.Parent.Parent.Parent));
                    await Until(() => Shown<EquipmentDetailView>(app) is View d && ViewTree.All(d).OfType<IconWithTextDisplayBlock>().Any(b => b.Text == "Valley Pump Co"));
                    // Tapping the parent of the CaptionLabel in client 502's block on the
                    // equipment detail starts the request for that client with the size preset.
                    await Ui(() => ViewTree.Tap((View)ViewTree.Find<IconWithTextDisplayBlock>(Shown<EquipmentDetailView>(app), b => b.Text == "Valley Pump Co").FindByName<Label>("CaptionLabel").Parent));
                    expected = (502, null, "28 m Boom");
                    break;
                case "client detail":
                    await Ui(() => TapMenu(app, Resx.AppResources.Clients));
                    // The wait requires both clients to be loaded so that the index found below
                    // refers to the right row.
                    await Until(() => Shown<ScListView>(app) is View v && ((RadListView)v.FindByName<RSRRadListView>("ListView")).ItemsSource?.Cast<ServiceClient>().Count() == 2);
                    await Ui(() =>
                    {
                        var clients = (ListView)Shown<ScListView>(app).FindByName<RSRRadListView>("ListView").Content;
                        // The row is tapped by the index of client 502 in the items source.
                        clients.NotifyRowTapped(clients.ItemsSource.Cast<ServiceClient>().ToList().FindIndex(c => c.ServiceClientID == 502), null);
                    });
                    await Until(() => Shown<ScDetailView>(app) != null);
                    await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(Shown<ScDetailView>(app), i => i.Icon == "playlist_add")));
                    expected = (502, null, null);
                    break;
            }
            var wizard = await WizardReadyAsync(app);
            var vm = await Ui(() => (WorkRequestWizardViewModel)wizard.BindingContext);
            Assert.Equal(expected.client, await Ui(() => vm.ServiceClient.ServiceClientID));
            Assert.Equal(expected.client, await Ui(() => vm.EditRecord.LocalServiceClientID));
            // The site comes from the UserSiteID value, and the size from the SizeRequestID
            // selection's display text, so null means nothing preset.
            Assert.Equal(expected.site, await Ui(() => (int?)Field(vm, "UserSiteID").Value));
            Assert.Equal(expected.size, await Ui(() => ((WorkRequestFieldListSelection)Field(vm, "SizeRequestID")).ValueObject?.Value));
        }

        // ---- the wizard's field rules (WorkRequestField), as UpdateFlags applies them on every change ----

        [Theory]
        [InlineData("lt=10", "9", true)]
        [InlineData("lt=10", "10", false)]
        [InlineData("gte=1", "1", true)]
        [InlineData("gte=1", "0", false)]
        [InlineData("ltf=Other", "4", true)]
        [InlineData("ltf=Other", "5", false)]
        [InlineData("gtf=Other", "6", true)]
        [InlineData("gtf=Other", "5", false)]
        [InlineData("ltef=Other", "5", true)]
        [InlineData("ltef=Other", "6", false)]
        public void BoundRulesCompareWithTheLimitOrTheOtherField(string rule, string value, bool valid)
        {
            // Other is fixed at 5. With that value, ltf passes 4 and fails 5, gtf passes 6 and
            // fails 5, and ltef passes 5 and fails 6, while lt and gte compare with their own
            // number.
            var fields = Form(Setting("Other", "input", "integer"), Setting("Value", "input", "integer", rule));
            fields[0].Value = "5";
            fields[1].Value = value;
            Assert.Equal(valid, Flags(fields)[1].IsValid);
        }

        [Theory]
        [InlineData("display=Source:user", "user", true)]
        [InlineData("display=Source:user", "users", false)]           // whole words only
        [InlineData("display=Source:user|client", "client", true)]
        [InlineData("display=Source:user|client", "users", false)]    // whole words for each alternative too
        [InlineData("display=Source:^user", "client", true)]          // ^ negates
        [InlineData("display=Source:^user", "user", false)]
        [InlineData("display=Source:user||Source:client", "client", true)]
        [InlineData("display=Source:user&&Site", "user", false)]      // Site has no value
        [InlineData("display=Source", "any", true)]                   // any value
        public void ShowRulesMatchWholeWordsAndCombine(string rule, string source, bool shown)
        {
            // Ruled also carries gt=5 and is given the value 1, so it is invalid whenever it is
            // shown; its IsValid therefore shows whether it was hidden. Site is left without a
            // value for the && case.
            var fields = Form(Setting("Source", "input", "longtext"), Setting("Site", "input", "integer"), Setting("Ruled", "input", "integer", rule + ";gt=5"));
            fields[0].Value = source;
            fields[2].Value = "1";
            Flags(fields);
            Assert.Equal(shown, fields[2].IsVisible);
            Assert.Equal(!shown, fields[2].IsValid);   // a hidden field counts as valid
        }

        [Theory]
        [InlineData("activate=Source:user|client", "client", true)]
        [InlineData("activate=Source:user|client", "users", false)]
        [InlineData("activate=Source:^user", "user", false)]
        public void EnableRulesMatchLikeShowRules(string rule, string source, bool enabled)
        {
            // Here the rule only decides IsActive, and the same whole-word and ^ matching applies.
            var fields = Form(Setting("Source", "input", "longtext"), Setting("Ruled", "input", "longtext", rule));
            fields[0].Value = source;
            Assert.Equal(enabled, Flags(fields)[1].IsActive);
        }

        // ---- helpers ----

        /// <summary>Fills the required fields: jobsite (hers, or the service client's), type, size, date, time, yards (and a PO number).</summary>
        private static async Task FillRequiredAsync(AppFixture app, WorkRequestWizardView wizard, string clientSite = null)
        {
            var vm = await Ui(() => (WorkRequestWizardViewModel)wizard.BindingContext);
            WorkRequestField F(string name) => vm.Fields.Single(f => f.UiSetting.Name == name);
            // Without a client site, the user's own site is picked; otherwise the radio button
            // switches to the client's jobsites and the named one is picked.
            if (clientSite == null)
                await PickAsync(app, wizard, F("UserSiteID"), "Main Street Tower");
            else
            {
                await Ui(() => ViewTree.Find<RadioButton>(Row(wizard, F("SiteSource")), r => (string)r.Content == "A site the service client keeps").IsChecked = true);
                await Until(() => F("JobsiteID").IsVisible && !vm.IsBusy);
                await PickAsync(app, wizard, F("JobsiteID"), clientSite);
            }
            await Until(() => !vm.IsBusy);
            await PickAsync(app, wizard, F("JobTypeID"), "Slab");
            await PickAsync(app, wizard, F("SizeRequestID"), "28 m Boom");
            await Ui(() =>
            {
                // Today plus 4 days at 7:45, 25 yards and PO-1 are the values the save and send
                // tests later find stored and on the server.
                ViewTree.Find<DatePicker>(Row(wizard, F("JobDate"))).Date = DateTime.Today.AddDays(4);
                ViewTree.Find<TimePicker>(Row(wizard, F("JobTime"))).Time = new TimeSpan(7, 45, 0);
                Entry(wizard, F("EstimatedVolume")).Text = "25";
                Entry(wizard, F("PONumber")).Text = "PO-1";
            });
            // The wait ends only when the form is valid and no work is pending, so the next tap of
            // the header action saves.
            await Until(() => vm.IsFormValid && !vm.IsBusy);
        }

        /// <summary>Header Save, then Send on the Summary tab.</summary>
        private static async Task SaveThenSendAsync(AppFixture app)
        {
            await Ui(() => TapHeaderAction(app));
            // Between the two taps the test waits for the Send flag, so the second tap of the same
            // button acts as Send.
            await Until(() => Shown<WorkRequestWizardSummaryTabView>(app) != null && MainView(app).HeaderFlags.HasFlag(UIHeaderFlags.ActionSend));
            await Ui(() => TapHeaderAction(app));
        }

        /// <summary>A new request from the list's plus, filled and saved, then the list again.</summary>
        private static async Task SaveDraftAsync(AppFixture app, JobListView list, string clientSite = null)
        {
            var wizard = await NewRequestFromPlusAsync(app, list);
            await FillRequiredAsync(app, wizard, clientSite);
            await Ui(() => TapHeaderAction(app));
            await Until(() => Shown<WorkRequestWizardSummaryTabView>(app) != null && !((WorkRequestWizardViewModel)wizard.BindingContext).IsBusy);
            // Going back through the menu must show the same list instance, which the caller keeps
            // using.
            await Ui(() => TapMenu(app, Resx.AppResources.Requests));
            await Until(() => Shown<JobListView>(app) == list && !((JobListViewModel)list.BindingContext).IsBusy);
        }

        /// <summary>Waits for the draft's row in the Pending tab, taps it and waits for the wizard on Details with a valid form.</summary>
        private static async Task<(WorkRequestWizardView, WorkRequestWizardViewModel)> ReopenDraftAsync(AppFixture app, JobListView list, Func<WorkRequestSync, bool> match)
        {
            // Matches only draft rows whose stored request passes the caller's test; server jobs
            // in the Pending tab never match.
            Func<object, bool> row = r => (r as PendingRequestViewModel)?.OriginalRecord is WorkRequestSync w && match(w);
            // The row has to be in the items source before the tap, because TapRowAsync looks up
            // its index there.
            await Until(() => !((JobListViewModel)list.BindingContext).IsBusy && list.FindByName<RSRListView>("PendingListView").ItemsSource.Cast<object>().Any(row));
            await TapRowAsync(list, "PendingListView", row);
            var wizard = await WizardReadyAsync(app);
            var vm = await Ui(() => (WorkRequestWizardViewModel)wizard.BindingContext);
            // A reopened draft opens on the Details tab, and its restored values must make the
            // form valid.
            await Until(() => Shown<WorkRequestWizardDetailsTabView>(app) != null && vm.IsFormValid);
            return (wizard, vm);
        }

        /// <summary>
        /// Reads the count shown on the Pending tab header, as text.
        /// </summary>
        private static string PendingCounter(JobListView list) => ViewTree.Find<CountLabel>(list.FindByName<TabViewItem>("PendingTab").Header).TagText;

        /// <summary>Save and Send with the network off: answers the no-network alert and waits for the list on its Pending tab.</summary>
        private static async Task<WorkRequestSync> SendOfflineAsync(AppFixture app)
        {
            // The network is restored in finally, so a failure here does not leave later steps or
            // tests offline.
            Connectivity.NetworkAccess = NetworkAccess.None;
            try
            {
                await SaveThenSendAsync(app);
                await Until(() => Alerts.Shown.Any(a => a.Message == Resx.AppResources.RequestSendNoNewtork));
                // Answering the no-network alert with true keeps the request for later sending.
                await Ui(() => Alerts.Shown.First(a => a.Message == Resx.AppResources.RequestSendNoNewtork).SetResult(true));
                // The wait requires the wizard to be closed, the list shown on its Pending tab and
                // idle, and the one stored row to have Resend status.
                await Until(() => Shown<WorkRequestWizardView>(app) == null && Shown<JobListView>(app) is JobListView l && l.FindByName<TabViewItem>("PendingTab").IsSelected
                    && !((JobListViewModel)l.BindingContext).IsBusy && app.App.Data.WorkRequestSyncTable.GetAllLocal().SingleOrDefault()?.LocalStatus == WorkRequestSyncStatus.Resend);
            }
            finally
            {
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }
            return app.App.Data.WorkRequestSyncTable.GetAllLocal().Single();
        }

        private static SwipeView PendingSwipe(JobListView list, Func<PendingRequestViewModel, bool> match)
        {
            // Each templated cell is a ViewCell whose View is a SwipeView, and the cell's
            // BindingContext is the row's PendingRequestViewModel.
            var cells = ((ITemplatedItemsView<Cell>)list.FindByName<RSRListView>("PendingListView")).TemplatedItems;
            return (SwipeView)Enumerable.Range(0, cells.Count).Select(i => (ViewCell)cells[i]).First(c => match((PendingRequestViewModel)c.BindingContext)).View;
        }

        private static List<string[]> RowTexts(JobListView list, string listName)
        {
            var cells = ((ITemplatedItemsView<Cell>)list.FindByName<RSRListView>(listName)).TemplatedItems;
            // Returns, for each row in order, the texts of all its labels in view-tree order.
            return Enumerable.Range(0, cells.Count).Select(i => ViewTree.All(((ViewCell)cells[i]).View).OfType<Label>().Select(l => l.Text).ToArray()).ToList();
        }

        /// <summary>A tap on the row whose item matches, as the list's renderer reports it.</summary>
        private static Task TapRowAsync(JobListView list, string listName, Func<object, bool> match) => Ui(() =>
        {
            var listView = list.FindByName<RSRListView>(listName);
            var items = listView.ItemsSource.Cast<object>().ToList();
            // FindIndex gives -1 when no item matches, and that index is passed on unchanged.
            listView.NotifyRowTapped(items.FindIndex(i => match(i)), null);
        });

        /// <summary>The header's back, then waits for the list again.</summary>
        private static async Task BackAsync(AppFixture app, JobListView list)
        {
            await Ui(() =>
            {
                var header = MainView(app).FindByName<GeneralHeader>("Header");
                ViewTree.Tap(header.FindByName<Label>("BackButton"));
                ViewTree.Tap((View)header.FindByName<Label>("BackIcon").Parent);
            });
            // The wait requires the same list instance to be shown again.
            await Until(() => Shown<JobListView>(app) == list);
        }

        private static UiSetting Setting(string name, string type, string validation, string validationParams = null)
        {
            // Name, APIMapping and Label all take the one name, so rules that refer to another
            // field by name find it.
            var setting = new UiSetting { Name = name, APIMapping = name, Label = name, Type = type, Validation = validation, ValidationParams = validationParams };
            // Both parse calls run before the field is created from the setting.
            setting.ParseValidationParams();
            setting.ParseDisplayParams();
            return setting;
        }

        /// <summary>
        /// One field is created per setting, in order, so the indexes the rule tests use follow the
        /// order of the arguments.
        /// </summary>
        private static List<WorkRequestField> Form(params UiSetting[] settings) =>
            settings.Select(s => WorkRequestField.CreateInstance(null, s)).ToList();

        /// <summary>The wizard's pass over every field after a change.</summary>
        private static List<WorkRequestField> Flags(List<WorkRequestField> fields)
        {
            // Each field gets the whole list so that bound, show and enable rules can read the
            // other fields' values, as on a change in the wizard.
            fields.ForEach(f => f.UpdateFlags(fields, null, null, null, true));
            return fields;
        }

        private static WorkRequestField Field(WorkRequestWizardViewModel vm, string name) => vm.Fields.Single(f => f.UiSetting.Name == name);

        /// <summary>
        /// Taps the menu entry whose border contains a label with the given text.
        /// </summary>
        private static void TapMenu(AppFixture app, string label) =>
            ViewTree.Tap(ViewTree.Find<RadBorder>(ViewTree.Find<MenuView>(MainView(app)), b => ViewTree.All(b).OfType<Label>().Any(l => l.Text == label)));

        /// <summary>Menu Sites, then the jobsite's row.</summary>
        private static async Task OpenJobsiteAsync(AppFixture app, string name)
        {
            await Ui(() => TapMenu(app, Resx.AppResources.Sites));
            // The wait requires the named jobsite to be in the list before its index is looked up
            // below.
            await Until(() => Shown<JobsitesView>(app) is JobsitesView v && ((RadListView)v.FindByName<RSRRadListView>("ListView")).ItemsSource?.Cast<Jobsite>().Any(j => j.JobsiteName == name) == true);
            await Ui(() =>
            {
                var sites = (ListView)Shown<JobsitesView>(app).FindByName<RSRRadListView>("ListView").Content;
                sites.NotifyRowTapped(sites.ItemsSource.Cast<Jobsite>().ToList().FindIndex(j => j.JobsiteName == name), null);
            });
            // The wait requires the detail view model to hold the named jobsite, not just the
            // detail view to be shown.
            await Until(() => Shown<JobsiteDetailView>(app) is JobsiteDetailView d && d.BindingContext is JobsiteDetailViewModel m && m.Jobsite?.JobsiteName == name);
        }

        /// <summary>Taps the AutoSuggest row shown as text and confirms with the header action.</summary>
        private static void ChooseInAutoSuggest(AppFixture app, string text)
        {
            var list = Shown<AutoSuggestView>(app).FindByName<ListView>("SuggestionsListView");
            // The row is found by its display text, and the header action then confirms the
            // choice.
            list.NotifyRowTapped(list.ItemsSource.Cast<AutoCompleteItem>().ToList().FindIndex(i => i.DisplayText == text), null);
            TapHeaderAction(app);
        }

        /// <summary>
        /// The field's row is the first view in tree order that is bound to the field and sits in a
        /// StackLayout filled from an items source.
        /// </summary>
        private static View Row(WorkRequestWizardView wizard, WorkRequestField field) =>
            ViewTree.All(wizard).OfType<View>().First(v => v.BindingContext == field && v.Parent is StackLayout sl && BindableLayout.GetItemsSource(sl) != null);

        private static RadEntry Entry(WorkRequestWizardView wizard, WorkRequestField field) =>
            ViewTree.Find<RadEntry>(Row(wizard, field));

        /// <summary>Taps a list field, picks the item shown as text in AutoSuggest and confirms with the header action.</summary>
        private static async Task PickAsync(AppFixture app, WorkRequestWizardView wizard, WorkRequestField field, string text)
        {
            // The view that opens the list is the one whose tap recognizer carries this field's
            // TapCommand.
            await Ui(() => ViewTree.Tap(ViewTree.All(Row(wizard, field)).OfType<View>().First(v =>
                v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.Command == ((WorkRequestFieldListSelection)field).TapCommand))));
            await Until(() => Shown<AutoSuggestView>(app) != null);
            await Ui(() => ChooseInAutoSuggest(app, text));
            // The pick is complete when AutoSuggest has closed and the field's selected text
            // equals the chosen one.
            await Until(() => Shown<AutoSuggestView>(app) == null && ((WorkRequestFieldListSelection)field).ValueObject?.Value == text);
        }

        /// <summary>
        /// An error counts as shown when the row has a visible label whose text equals the field's
        /// current ErrorMessage.
        /// </summary>
        private static bool ErrorShown(WorkRequestWizardView wizard, WorkRequestField field) =>
            ViewTree.All(Row(wizard, field)).OfType<Label>().Any(l => l.Text == field.ErrorMessage && l.IsVisible);

        /// <summary>
        /// Save counts as enabled only when the button is fully opaque and the header flags include
        /// ActionEnabled.
        /// </summary>
        private static Task<bool> SaveEnabledAsync(AppFixture app) =>
            Ui(() => MainView(app).FindByName<GeneralHeader>("Header").FindByName<RadBorder>("SaveButton").Opacity == 1
                && MainView(app).HeaderFlags.HasFlag(UIHeaderFlags.ActionEnabled));

        /// <summary>Answers the confirmation dialog on the popup stack with its Yes or No button.</summary>
        private static async Task AnswerConfirmationAsync(bool yes)
        {
            await Until(() => PopupNavigation.Instance.PopupStack.OfType<ConfirmationDialog>().Any());
            await Ui(() =>
            {
                // The last confirmation dialog on the popup stack is the topmost one, and its
                // command answers it.
                var vm = (ConfirmationDialogViewModel)PopupNavigation.Instance.PopupStack.OfType<ConfirmationDialog>().Last().BindingContext;
                (yes ? vm.ConfirmCommand : vm.CancelCommand).Execute(null);
            });
        }

        /// <summary>
        /// Save, Send and AutoSuggest's confirm all go through this one header button.
        /// </summary>
        private static void TapHeaderAction(AppFixture app) =>
            ViewTree.Tap(MainView(app).FindByName<GeneralHeader>("Header").FindByName<RadBorder>("SaveButton"));

        private static async Task<WorkRequestWizardView> NewRequestFromPlusAsync(AppFixture app, JobListView list)
        {
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(list, i => i.Icon == "add")));
            return await WizardReadyAsync(app);
        }

        private static async Task<WorkRequestWizardView> WizardReadyAsync(AppFixture app)
        {
            await Until(() => Shown<WorkRequestWizardView>(app) is WorkRequestWizardView w
                && w.BindingContext is WorkRequestWizardViewModel vm && !vm.IsBusy && vm.Fields.Count > 0);
            return await Ui(() => Shown<WorkRequestWizardView>(app));
        }

        private static MainContentView MainView(AppFixture app) =>
            ((MainPage)RapidServiceRequest.Host.AppStart.ShownPage(app.App)).FindByName<MainContentView>("MainContent");

        /// <summary>
        /// Returns the first element of the type in the main content's tree, or null when none is
        /// shown.
        /// </summary>
        private static T Shown<T>(AppFixture app) where T : Element =>
            ViewTree.All(MainView(app)).OfType<T>().FirstOrDefault();

        private static async Task<JobListView> OpenRequestsAsync(AppFixture app, string user = "alice@example.com", string password = "Alice#2024")
        {
            await StartTests.SignInAsync(app, user, password);
            await Until(() => RapidServiceRequest.Host.AppStart.ShownPage(app.App) is MainPage);
            await Ui(() => TapMenu(app, Resx.AppResources.Requests));
            var alice = user.StartsWith("alice");
            // Only the first test user has jobs and a primary client to wait for; any other
            // account only needs the list to show.
            await Until(() => Shown<JobListView>(app) is JobListView list && (!alice || ((JobListViewModel)list.BindingContext).ActiveCount == 2
                && app.App.Data.ServiceClientTable.GetPrimary() != null));
            // The first pull after sign-in is over (forms, jobs, jobsites) and no sync runs, as when a person starts.
            var sync = app.App.SynchronizationProcessor;
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // Reads two private fields of the processor by reflection. If either is renamed,
            // GetField returns null and the wait fails with an exception instead of timing out.
            await Until(() => (int)typeof(RSRSynchronizationProcessor).GetField("syncRoutines", flags).GetValue(sync) == 0
                && typeof(RSRSynchronizationProcessor).GetField("lastContentSyncDateTime", flags).GetValue(sync) != null
                && !((JobListViewModel)Shown<JobListView>(app).BindingContext).IsBusy);
            return await Ui(() => Shown<JobListView>(app));
        }
    }
}
