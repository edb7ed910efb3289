/*
 * End-to-end UI tests of the Jobsites screens. Each test starts the app with StartAsync, signs in,
 * and walks the Xamarin.Forms view tree to reach its controls. It drives those controls by calling
 * their Send/Notify methods, then checks both the server records in app.Api.State and the local
 * tables in app.App.Data. UI reads and actions run through Ui(...), and waits for asynchronous
 * effects poll through Until(...); both are imported statically from AppFixture. Every read or
 * write of app.Api.State is made under a lock on that object. The private helpers at the end find
 * the list, rows, form fields, header buttons and popups, so each test reads as a sequence of user
 * steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Droid;
using RapidServiceRequest.Host;
using RapidServiceRequest.Models;
using RapidServiceRequest.ViewModels.Jobsites;
using RapidServiceRequest.ViewModels.WorkRequests;
using RapidServiceRequest.Views;
using RapidServiceRequest.Views.Controls;
using RapidServiceRequest.Views.Jobsites;
using RapidServiceRequest.Views.WorkRequests;
using RapidServiceRequest.Views.AutoSuggest;
using RapidServiceRequest.Views.Dialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xunit;
using static RapidServiceRequest.Tests.AppFixture;

namespace RapidServiceRequest.Tests
{
    // The jobsite jobs, each from the app's start with alice signed in.
    public class JobsiteJobsTests
    {
        /// <summary>
        /// Checks the list's row order and icon marks, then a pull-to-refresh that adds a new type
        /// and site, then long presses. Main Street Tower is verified with a powerline
        /// (check_circle, power_input, green). Lakeview is unverified (help, no second mark,
        /// black).
        /// </summary>
        [Fact]
        public async Task SitesListShowsMarksRefreshesAndMapsOnLongPress()
        {
            // await using disposes the app when the test ends, including when an assertion throws.
            await using var app = await StartAsync();
            var list = await OpenSitesListAsync(app);

            // Rows walks the live templated cells, so the list is materialised inside Ui instead
            // of being enumerated later.
            var rows = await Ui(() => Rows(list).ToList());
            Assert.Equal(new[] { "Main Street Tower", "Lakeview Homes Lot 7" }, rows.Select(r => r.name));
            // Comparing tuples checks all three marks in one assertion and reports every field on
            // a mismatch.
            Assert.Equal(("check_circle", "power_input", Color.Green), (rows[0].icon.SubIconText, rows[0].icon.SubIconText2, rows[0].icon.SubIconColor));
            Assert.Equal(("help", "", Color.Black), (rows[1].icon.SubIconText, rows[1].icon.SubIconText2, rows[1].icon.SubIconColor));

            // Pull to refresh pulls the server's jobsites and jobsite types.
            lock (app.Api.State)
            {
                // The new site refers to TypeID 5. The test later expects the refresh to store
                // that type locally, so refreshing must pull the types as well as the sites.
                app.Api.State.JobsiteTypes.Add(new ApiStub.JobsiteTypeRecord { TypeID = 5, TypeName = "Bridge" });
                // UserID 1 is the same owner id the add test expects on a newly saved site.
                app.Api.State.Jobsites.Add(new ApiStub.JobsiteRecord { UserID = 1, JobsiteID = 1010, JobsiteName = "River Bridge", Location = "1 River Rd", City = "Springfield", TypeID = 5 });
            }
            // RSRRadListView holds a plain ListView as its Content; refresh and row taps go to
            // that inner view.
            await Ui(() => ((Xamarin.Forms.ListView)list.Content).BeginRefresh());
            // The wait also requires IsRefreshing to be false, so the type-table check below runs
            // only after the refresh has fully finished, not just after the rows changed.
            await Until(() => Rows(list).Count() == 3 && !((Xamarin.Forms.ListView)list.Content).IsRefreshing);
            Assert.Equal("Bridge", app.App.Data.JobsiteTypeTable.FindLocal(5)?.TypeName);
            // The address joins the non-empty parts. The new site has no state or zip, so it shows
            // as "1 River Rd, Springfield" with no trailing commas.
            Assert.Equal(new[] { "100 Main St, Springfield, IL 62701", "7 Lakeview Dr, Springfield, IL 62704", "1 River Rd, Springfield" }, await Ui(() => Rows(list).Select(r => r.address).ToArray()));

            // A long press opens the site on the map; one at 0,0 is not opened.
            Xamarin.Essentials.Map.OpenedLocations.Clear();
            // A hold is sent for all three rows in one UI step. Only Main Street Tower has a
            // position; Lakeview and River Bridge are at 0,0, so only one location is expected.
            await Ui(() => { foreach (var site in Rows(list).Select(r => r.site)) list.SendItemHold(site); });
            await Until(() => Xamarin.Essentials.Map.OpenedLocations.Count == 1);
            // This is site 1001's saved position; the other tests use the same pair.
            Assert.Equal((39.799, -89.644), (Xamarin.Essentials.Map.OpenedLocations[0].Latitude, Xamarin.Essentials.Map.OpenedLocations[0].Longitude));
        }

        /// <summary>
        /// Checks the info tab's display blocks and visible tags, that a tap on the address opens
        /// the map, and that the requests tab loads site 1001's four jobs.
        /// </summary>
        [Fact]
        public async Task SiteDetailShowsInfoTabAndRequestsTab()
        {
            await using var app = await StartAsync();
            var (main, detail) = await OpenSiteAsync(app, "Main Street Tower");

            var info = await Ui(() => ViewTree.Find<JobsiteInfoTabView>(detail));
            var texts = await Ui(() => ViewTree.All(info).OfType<IconWithTextDisplayBlock>().Select(b => b.Text).ToList());
            // There are six blocks in layout order. Blocks with no value still exist and read as
            // "", so the position of each value in this list is checked too.
            Assert.Equal(new[] { "Commercial", "100 Main St, Springfield, IL 62701", "12-storey office block", "", "1st Ave", "" }, texts);
            // Only visible tags count; tags for marks the site lacks stay in the tree but are
            // hidden.
            var tags = await Ui(() => ViewTree.All(info).OfType<TagLabel>().Where(t => t.IsVisible).Select(t => t.TagText).ToList());
            Assert.Equal(new[] { Resx.AppResources.Verified, Resx.AppResources.Powerline }, tags);
            Xamarin.Essentials.Map.OpenedLocations.Clear();
            // The tap is aimed at the parent of the address block's TextLabel, not at the label
            // itself.
            await Ui(() => ViewTree.Tap(ViewTree.All(info).OfType<IconWithTextDisplayBlock>().Single(b => b.DataType == IconWithTextDisplayBlock.Type.Address).FindByName<Label>("TextLabel").Parent as View));
            await Until(() => Xamarin.Essentials.Map.OpenedLocations.Count == 1);
            Assert.Equal(39.799, Xamarin.Essentials.Map.OpenedLocations[0].Latitude);

            // Tab item 2 of the bottom bar shows the requests tab here.
            await TapTabAsync(main, 2);
            var requests = await Ui(() => ViewTree.Find<JobsiteRequestsTabView>(detail));
            // The server holds four jobs for site 1001. The requests test gets five only because
            // it adds a local draft.
            await Until(() => ((JobsiteRequestTabViewModel)requests.BindingContext).Jobs.Count == 4);
        }

        /// <summary>
        /// Adds a site through the form. It checks the leave prompt, that Save stays disabled until
        /// the required fields are given, and that the saved record lands on both the server and
        /// the local table.
        /// </summary>
        [Fact]
        public async Task AddSitePicksThroughAutoSuggestAsksOnLeaveAndSaves()
        {
            await using var app = await StartAsync();
            await OpenSitesListAsync(app);
            var main = await MainAsync(app);
            // The add button is the IconInCircle with the "add" icon inside the Jobsites view.
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(ViewTree.Find<JobsitesView>(main), c => c.Icon == "add")));
            var form = await Ui(() => ViewTree.Find<AddEditJobsiteView>(main));

            // Leaving with a change asks first; staying keeps the form.
            await TypeAsync(form, Resx.AppResources.JobsiteName, "North Yard");
            await TapBackAsync(main);
            // QuitEditCancel is the stay answer; the form being still in the tree (Parent set)
            // proves that nothing closed.
            await AnswerAsync<ConfirmationDialog>(Resx.AppResources.QuitEditCancel);
            Assert.True(await Ui(() => form.Parent != null));

            // Name, street, city and type are required: Save stays disabled until all are given.
            await TypeAsync(form, Resx.AppResources.Location, "5 Yard Rd");
            await TypeAsync(form, Resx.AppResources.City, "Toronto");
            // SaveEnabledAsync treats the Save button as enabled only when its Opacity is exactly
            // 1.
            Assert.False(await SaveEnabledAsync(main));
            await PickAsync(main, form, Resx.AppResources.JobsiteType, "Municipal");
            Assert.True(await SaveEnabledAsync(main));
            // Country is picked before State, the same order the form lists them.
            await PickAsync(main, form, Resx.AppResources.Country, "Canada");
            await PickAsync(main, form, Resx.AppResources.State, "Ontario");

            await TapSaveAsync(main);
            // ShownSite is null while the form covers the detail screen, so this wait also waits
            // for the form to close after saving.
            await Until(() => ShownSite(main)?.JobsiteName == "North Yard");
            var onServer = ServerSite(app, await Ui(() => ShownSite(main).JobsiteID));
            // The pick lists show names, but the record stores codes: Municipal is TypeID 4,
            // Ontario is "ON" and Canada is "CA".
            Assert.Equal(("North Yard", 1, 4, "5 Yard Rd", "Toronto", "ON", "CA"), (onServer.JobsiteName, onServer.UserID, onServer.TypeID, onServer.Location, onServer.City, onServer.State, onServer.Country));
            var local = app.App.Data.JobsiteTable.FindLocal(onServer.JobsiteID);
            Assert.Equal(("North Yard", 4, "ON", "CA"), (local.JobsiteName, local.JobsiteType, local.State, local.Country));
        }

        /// <summary>
        /// Edits the address of the verified site 1001. The expected Yes position is the one the
        /// server gives for "7 Lakeview Dr", the same pair the verify test gets for site 1002.
        /// </summary>
        [Theory]
        [InlineData(true, 39.7601, -89.6812)]   // Yes: re-mapped at the server's position for the new address
        [InlineData(false, 39.799, -89.644)]    // Cancel: saved, the old position kept
        public async Task EditVerifiedSiteAsksWhetherToRemapTheChangedAddress(bool remap, double latitude, double longitude)
        {
            await using var app = await StartAsync();
            var (main, detail) = await OpenSiteAsync(app, "Main Street Tower");
            // The "create" icon on the detail screen opens the same form in edit mode.
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(detail, c => c.Icon == "create")));
            var form = await Ui(() => ViewTree.Find<AddEditJobsiteView>(main));
            await TypeAsync(form, Resx.AppResources.Location, "7 Lakeview Dr");
            await TypeAsync(form, Resx.AppResources.ParcelNumber, "P-77");

            // No keeps the form open and saves nothing.
            await TapSaveAsync(main);
            // No is the third answer. The server record keeps "100 Main St" and the form stays
            // open.
            await AnswerAsync<YesNoCancelDialog>(Resx.AppResources.No);
            Assert.Equal("100 Main St", ServerSite(app, 1001).Location);
            Assert.True(await Ui(() => form.Parent != null));

            await TapSaveAsync(main);
            await AnswerAsync<YesNoCancelDialog>(remap ? Resx.AppResources.Yes : Resx.AppResources.Cancel);
            await Until(() => ShownSite(main)?.Location == "7 Lakeview Dr");
            // Attribute arguments cannot be decimal constants, so the doubles from InlineData are
            // cast here to match the decimal fields.
            var expected = ("7 Lakeview Dr", "P-77", (decimal)latitude, (decimal)longitude);
            var onServer = ServerSite(app, 1001);
            Assert.Equal(expected, (onServer.Location, onServer.ParcelNumber, onServer.Latitude, onServer.Longitude));
            var local = app.App.Data.JobsiteTable.FindLocal(1001);
            Assert.Equal(expected, (local.Location, local.ParcelNumber, local.Latitude, local.Longitude));
        }

        /// <summary>
        /// Cloning opens the form filled from site 1001. Saving under a new name creates a separate
        /// site and leaves the original untouched.
        /// </summary>
        [Fact]
        public async Task CloneSavesANewSitePrefilledFromTheOld()
        {
            await using var app = await StartAsync();
            var (main, detail) = await OpenSiteAsync(app, "Main Street Tower");
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(detail, c => c.Icon == "content_copy")));
            var form = await Ui(() => ViewTree.Find<AddEditJobsiteView>(main));
            // The first six fields are name, type, street, city, country and state. They are shown
            // as display names ("Illinois"), while the server keeps "IL".
            Assert.Equal(new[] { "Main Street Tower", "Commercial", "100 Main St", "Springfield", "United States", "Illinois" },
                await Ui(() => ViewTree.All(form).OfType<EntryWithIcon>().Take(6).Select(e => e.EntryText).ToArray()));

            await TypeAsync(form, Resx.AppResources.JobsiteName, "Main Street Tower B");
            await TapSaveAsync(main);
            await Until(() => ShownSite(main)?.JobsiteName == "Main Street Tower B");
            var clone = ServerSite(app, await Ui(() => ShownSite(main).JobsiteID));
            Assert.NotEqual(1001, clone.JobsiteID);
            // These values are copied from 1001 without being retyped. TypeID 2 is Commercial,
            // matching the detail test's first block.
            Assert.Equal(("100 Main St", "Springfield", "IL", 2, "1st Ave", true), (clone.Location, clone.City, clone.State, clone.TypeID, clone.XStreet, clone.IsPowerlinePresent));
            Assert.Equal("Main Street Tower", ServerSite(app, 1001).JobsiteName);
            Assert.Equal("Main Street Tower B", app.App.Data.JobsiteTable.FindLocal(clone.JobsiteID).JobsiteName);
        }

        /// <summary>
        /// Site 1002 starts at 0,0 and unverified. It is verified by geocoding, unverified,
        /// verified at the device position, then unverified and verified again at its now-saved
        /// position.
        /// </summary>
        [Fact]
        public async Task VerifyWithGeocodedSavedOrDevicePositionAndUnverify()
        {
            await using var app = await StartAsync();
            var (main, detail) = await OpenSiteAsync(app, "Lakeview Homes Lot 7");
            var site = await Ui(() => ShownSite(main));

            // The site has no position yet: its address is geocoded by the server, then confirmed.
            await VerifyAsync(detail, Resx.AppResources.JobsiteLocationCapitalized, Resx.AppResources.VerifyLocationCapitalized);
            await Until(() => site.IsVerified);
            // Coords gives (latitude, longitude, VerifyStatus); status 1 means verified and 0
            // means not.
            Assert.Equal((39.7601m, -89.6812m, (byte)1), Coords(ServerSite(app, 1002)));
            Assert.Equal((39.7601m, -89.6812m, (byte)1), Coords(app.App.Data.JobsiteTable.FindLocal(1002)));

            // Unverify asks, then clears the status and keeps the position.
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(detail, c => c.Icon == "help")));
            await AnswerAsync<ConfirmationDialog>(Resx.AppResources.Yes);
            await Until(() => !site.IsVerified);
            // Unverify sets the status back to 0 but keeps the geocoded position.
            Assert.Equal((39.7601m, -89.6812m, (byte)0), Coords(ServerSite(app, 1002)));
            Assert.Equal((byte)0, app.App.Data.JobsiteTable.FindLocal(1002).VerifyStatus);

            // The device's position is saved at once.
            Xamarin.Essentials.Geolocation.LastKnownLocation = new Xamarin.Essentials.Location(39.75, -89.7);
            try
            {
                // Only one button is given: the device position is saved with no second confirm
                // step.
                await VerifyAsync(detail, Resx.AppResources.YourCurrentLocationCapitalized);
            }
            finally
            {
                Xamarin.Essentials.Geolocation.LastKnownLocation = null;
            }
            await Until(() => site.IsVerified);
            Assert.Equal((39.75m, -89.7m, (byte)1), Coords(ServerSite(app, 1002)));
            Assert.Equal((39.75m, -89.7m, (byte)1), Coords(app.App.Data.JobsiteTable.FindLocal(1002)));

            // A site with a saved position is verified at it, without geocoding.
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(detail, c => c.Icon == "help")));
            await AnswerAsync<ConfirmationDialog>(Resx.AppResources.Yes);
            await Until(() => !site.IsVerified);
            // The same two buttons now verify at the saved 39.75,-89.7 instead of geocoding the
            // address again, which would give 39.7601,-89.6812.
            await VerifyAsync(detail, Resx.AppResources.JobsiteLocationCapitalized, Resx.AppResources.VerifyLocationCapitalized);
            await Until(() => site.IsVerified);
            Assert.Equal((39.75m, -89.7m, (byte)1), Coords(ServerSite(app, 1002)));
        }

        /// <summary>
        /// Share puts the same text on the clipboard and sends it as one share request.
        /// </summary>
        [Fact]
        public async Task ShareCopiesTheSiteTextAndHandsItToTheShareSheet()
        {
            await using var app = await StartAsync();
            var (main, detail) = await OpenSiteAsync(app, "Main Street Tower");
            Xamarin.Essentials.Share.Requests.Clear();
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(detail, c => c.Icon == "share")));

            await Until(() => Xamarin.Essentials.Share.Requests.Count == 1);
            // The lines are name, address without zip, cross street, then coordinates with four
            // decimals (39.799 shows as "39.7990").
            var text = string.Join(Environment.NewLine, "Main Street Tower", "100 Main St, Springfield, IL", "1st Ave", "(39.7990, -89.6440)");
            Assert.Equal(text, Xamarin.Essentials.Clipboard.Text);
            Assert.Equal(text, Xamarin.Essentials.Share.Requests[0].Text);
        }

        /// <summary>
        /// Swipe-delete asks first. After a Yes the site is gone from the list, the server and the
        /// local table. Deleting the last site shows the empty message.
        /// </summary>
        [Fact]
        public async Task SwipeDeleteAsksThenRemovesTheSiteEverywhere()
        {
            await using var app = await StartAsync();
            var list = await OpenSitesListAsync(app);
            var main = await MainAsync(app);

            // A double tap on No answers once; the second tap, while the dialog closes, is ignored.
            await SwipeDeleteAsync(list, "Lakeview Homes Lot 7");
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is ConfirmationDialog);
            var dialog = await Ui(() => PopupNavigation.Instance.PopupStack.Last());
            await Ui(() =>
            {
                var no = ViewTree.Find<Button>(dialog, b => b.Text == Resx.AppResources.No);
                // Both clicks run in one UI step, before the dialog can leave the stack.
                no.SendClicked();
                no.SendClicked();
            });
            await Until(() => !PopupNavigation.Instance.PopupStack.Contains(dialog));
            // After No the site still exists on the server.
            Assert.NotNull(ServerSite(app, 1002));

            await SwipeDeleteAsync(list, "Lakeview Homes Lot 7");
            await AnswerAsync<ConfirmationDialog>(Resx.AppResources.Yes);
            await Until(() => Rows(list).Select(r => r.name).SequenceEqual(new[] { "Main Street Tower" }));
            Assert.Null(ServerSite(app, 1002));
            Assert.Null(app.App.Data.JobsiteTable.FindLocal(1002));

            // With no site left, the empty-list message shows.
            await SwipeDeleteAsync(list, "Main Street Tower");
            await AnswerAsync<ConfirmationDialog>(Resx.AppResources.Yes);
            // The empty message is a LinkLabel; its text is read from the FormattedText of the
            // Label inside it.
            var empty = await Ui(() => ViewTree.Find<JobsitesView>(main).FindByName<LinkLabel>("emptyLabel"));
            await Until(() => empty.IsVisible && !Rows(list).Any());
            Assert.Equal(Resx.AppResources.JobsitesEmpty, await Ui(() => ViewTree.Find<Label>(empty).FormattedText.ToString()));
        }

        /// <summary>
        /// The requests tab merges local queued requests with server jobs. It also covers reopening
        /// a draft, pull-to-refresh, swipe-removing the draft and opening a job.
        /// </summary>
        [Fact]
        public async Task RequestsTabListsServerJobsAndQueuedRequestsRefreshesSwipesAndOpens()
        {
            await using var app = await StartAsync();
            var list = await OpenSitesListAsync(app);
            // The draft is inserted only after the two service clients are stored locally. It
            // belongs to site 1001, so it shows on that site's tab.
            await Until(() => app.App.Data.ServiceClientTable.GetAllLocal().Count == 2);
            var draft = new WorkRequestSync { LocalServiceClientID = 501, LocalServiceClientContractorID = 7001, LocalJobsiteID = 1001, LocalStatus = WorkRequestSyncStatus.Draft, LocalSelectedSiteName = "Main Street Tower" };
            app.App.Data.WorkRequestSyncTable.InsertItemLocal(draft);
            // Passing the already opened list skips a second sign-in in OpenSiteAsync.
            var (main, detail) = await OpenSiteAsync(app, "Main Street Tower", list);
            await TapTabAsync(main, 2);
            var tab = await Ui(() => ViewTree.Find<JobsiteRequestsTabView>(detail));
            var jobs = await Ui(() => ((JobsiteRequestTabViewModel)tab.BindingContext).Jobs);
            var rows = await Ui(() => tab.FindByName<RSRListView>("JobsListView"));

            // The queued draft and the server's pending job first, then upcoming and completed jobs.
            await Until(() => jobs.Count == 5);
            // The first two rows are PendingRequestViewModels; one wraps the local draft and the
            // other wraps the server's pending job 2001.
            var queued = await Ui(() => jobs.Take(2).Cast<PendingRequestViewModel>().Select(p => p.OriginalRecord).ToList());
            Assert.Equal(draft.ID, queued.OfType<WorkRequestSync>().Single().ID);
            Assert.Equal(2001, queued.OfType<Job>().Single().PourID);
            Assert.Equal(new[] { 2003, 2004, 2006 }, await Ui(() => jobs.Skip(2).Cast<JobViewModel>().Select(j => j.Job.PourID).ToArray()));

            // The queued row reopens in the wizard.
            await Ui(() => rows.NotifyRowTapped(jobs.IndexOf(jobs.OfType<PendingRequestViewModel>().Single(p => p.OriginalRecord is WorkRequestSync)), null));
            await Until(() => ViewTree.All(main).OfType<WorkRequestWizardView>().Any(w => ((WorkRequestWizardViewModel)w.BindingContext).EditRecord?.ID == draft.ID));
            await TapBackAsync(main);
            // After going back, the wait needs both site 1001 on screen and all five rows
            // reloaded.
            await Until(() => ShownSite(main)?.JobsiteID == 1001 && jobs.Count == 5);

            // Pull to refresh asks the server again.
            lock (app.Api.State)
                app.Api.State.Jobs.Single(j => j.PourID == 2006).RequestSiteID = null;
            await Ui(() => rows.BeginRefresh());
            await Until(() => jobs.Count == 4 && !rows.IsRefreshing);

            // The queued row is swiped away after a yes.
            await Ui(() =>
            {
                var row = jobs.IndexOf(jobs.OfType<PendingRequestViewModel>().Single(p => p.OriginalRecord is WorkRequestSync));
                ((SwipeItemView)((SwipeView)((ViewCell)((ITemplatedItemsView<Cell>)rows).TemplatedItems[row]).View).LeftItems[0]).OnInvoked();
            });
            await AnswerAsync<ConfirmationDialog>(Resx.AppResources.Yes);
            // Three rows remain (2001, 2003, 2004), and the draft is also gone from the local
            // table.
            await Until(() => jobs.Count == 3);
            Assert.Empty(app.App.Data.WorkRequestSyncTable.GetAllLocal());

            // A job row opens its details.
            await Ui(() => rows.NotifyRowTapped(jobs.Count - 1, null));
            await Until(() => ViewTree.All(main).OfType<JobDetailsView>().Any());
        }

        // ---- rules and error paths the jobs rest on ----

        [Fact]
        public async Task LeavingTheFormClosesAtOnceWithoutChangesAndOnlyOnConfirmAfterThem()
        {
            // Leaving an unchanged form closes it with no dialog. Leaving after a change closes it
            // only once QuitEditConfirm is pressed, and nothing is saved.
            await using var app = await StartAsync();
            await OpenSitesListAsync(app);
            var main = await MainAsync(app);
            var add = await Ui(() => ViewTree.Find<IconInCircle>(ViewTree.Find<JobsitesView>(main), c => c.Icon == "add"));

            await Ui(() => ViewTree.Tap(add));
            await TapBackAsync(main);
            await Until(() => !ViewTree.All(main).OfType<AddEditJobsiteView>().Any());
            Assert.Empty(PopupNavigation.Instance.PopupStack.OfType<ConfirmationDialog>());

            await Ui(() => ViewTree.Tap(add));
            await TypeAsync(await Ui(() => ViewTree.Find<AddEditJobsiteView>(main)), Resx.AppResources.City, "Peoria");
            await TapBackAsync(main);
            await AnswerAsync<ConfirmationDialog>(Resx.AppResources.QuitEditConfirm);
            await Until(() => !ViewTree.All(main).OfType<AddEditJobsiteView>().Any());
            // Still the two seeded sites: the typed city was thrown away.
            Assert.Equal(2, app.App.Data.JobsiteTable.GetAllLocal().Count);
        }

        /// <summary>
        /// A save with no network shows the no-network alert, keeps the form open and stores the
        /// site in neither place.
        /// </summary>
        [Fact]
        public async Task AddWithoutNetworkSaysSoKeepsTheFormAndStoresNothing()
        {
            await using var app = await StartAsync();
            await OpenSitesListAsync(app);
            var main = await MainAsync(app);
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(ViewTree.Find<JobsitesView>(main), c => c.Icon == "add")));
            var form = await Ui(() => ViewTree.Find<AddEditJobsiteView>(main));
            await TypeAsync(form, Resx.AppResources.JobsiteName, "Offline Yard");
            await TypeAsync(form, Resx.AppResources.Location, "9 Yard Rd");
            await TypeAsync(form, Resx.AppResources.City, "Peoria");
            await PickAsync(main, form, Resx.AppResources.JobsiteType, "Industrial");

            // NetworkAccess is static, so it is set back to Internet in finally even if the alert
            // never shows.
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
            try
            {
                await TapSaveAsync(main);
                await Until(() => Alerts.Shown.Any(a => a.Message == Resx.AppResources.NoNetworkErrorMessage));
                // The recorded alert is answered with true, which lets the awaiting save continue.
                Alerts.Shown.First(a => a.Message == Resx.AppResources.NoNetworkErrorMessage).SetResult(true);
            }
            finally
            {
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
            }
            // The view model's IsBusy must clear before the checks, so they see the state after
            // the save attempt has ended.
            await Until(() => !((AddEditJobsiteViewModel)form.BindingContext).IsBusy);
            Assert.True(await Ui(() => form.Parent != null));
            Assert.Equal(2, app.App.Data.JobsiteTable.GetAllLocal().Count);
            lock (app.Api.State)
                Assert.DoesNotContain(app.Api.State.Jobsites, j => j.JobsiteName == "Offline Yard");
        }

        /// <summary>
        /// With no device position, the dialog shows its CannotVerify section. Closing it leaves
        /// site 1002 at 0,0 and unverified.
        /// </summary>
        [Fact]
        public async Task VerifyWithoutADevicePositionSaysSoAndChangesNothing()
        {
            await using var app = await StartAsync();
            var (main, detail) = await OpenSiteAsync(app, "Lakeview Homes Lot 7");
            Xamarin.Essentials.Geolocation.LastKnownLocation = null;
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(detail, c => c.Icon == "check")));
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is JobsiteVerifyDialog);
            var dialog = await Ui(() => PopupNavigation.Instance.PopupStack.Last());
            await Ui(() => ViewTree.Find<Button>(dialog, b => b.Text == Resx.AppResources.YourCurrentLocationCapitalized).SendClicked());

            var cannot = await Ui(() => dialog.FindByName<StackLayout>("CannotVerify"));
            await Until(() => cannot.IsVisible && ViewTree.Find<Label>(cannot).Text.StartsWith("Unable to verify device location"));
            // A background click closes the popup; no button is pressed.
            await Ui(() => dialog.SendBackgroundClick());
            await Until(() => !PopupNavigation.Instance.PopupStack.Contains(dialog));
            Assert.Equal((0m, 0m, (byte)0), Coords(ServerSite(app, 1002)));
            Assert.False(app.App.Data.JobsiteTable.FindLocal(1002).IsVerified);
        }

        /// <summary>
        /// The server record for 1002 is removed first, so the delete cannot succeed there.
        /// </summary>
        [Fact]
        public async Task DeleteRefusedByTheServerKeepsTheSite()
        {
            await using var app = await StartAsync();
            var list = await OpenSitesListAsync(app);
            lock (app.Api.State)
                app.Api.State.Jobsites.RemoveAll(j => j.JobsiteID == 1002);
            // The popup count is recorded before the swipe, so the wait below ends only when every
            // popup opened since has closed.
            var popups = PopupNavigation.Instance.PopupStack.Count;

            await SwipeDeleteAsync(list, "Lakeview Homes Lot 7");
            await AnswerAsync<ConfirmationDialog>(Resx.AppResources.Yes);
            await Until(() => PopupNavigation.Instance.PopupStack.Count == popups);
            // Both rows remain, and the local copy of 1002 is kept.
            Assert.Equal(new[] { "Main Street Tower", "Lakeview Homes Lot 7" }, await Ui(() => Rows(list).Select(r => r.name).ToArray()));
            Assert.NotNull(app.App.Data.JobsiteTable.FindLocal(1002));
        }

        // ---- helpers ----

        private static async Task<RSRRadListView> OpenSitesListAsync(AppFixture app)
        {
            // Each test signs in here, then waits for the main page and for two sites and four
            // types to be synced locally before opening the tab.
            await StartTests.SignInAsync(app);
            await Until(() => AppStart.ShownPage(app.App) is MainPage);
            await Until(() => app.App.Data.JobsiteTable.GetAllLocal().Count == 2 && app.App.Data.JobsiteTypeTable.GetAllLocal().Count == 4);
            var main = await MainAsync(app);
            // The Jobsites tab is the RadBorder whose UITab binding has the Jobsites menu id.
            await Ui(() => ViewTree.Tap(ViewTree.Find<RadBorder>(main, b => b.BindingContext is UITab t && t.ItemId == (int)MenuItemType.Jobsites)));
            return await Ui(() => ViewTree.Find<JobsitesView>(main).FindByName<RSRRadListView>("ListView"));
        }

        private static async Task<(MainContentView main, JobsiteDetailView detail)> OpenSiteAsync(AppFixture app, string name, RSRRadListView list = null)
        {
            // The list is opened, with its sign-in, only when the caller did not pass one.
            list ??= await OpenSitesListAsync(app);
            var main = await MainAsync(app);
            // The row index comes from Rows, so it follows the order the list shows.
            await Ui(() => ((Xamarin.Forms.ListView)list.Content).NotifyRowTapped(Rows(list).ToList().FindIndex(r => r.name == name), null));
            var detail = await Ui(() => ViewTree.Find<JobsiteDetailView>(main));
            return (main, detail);
        }

        /// <summary>A tap on the bottom tab bar's item with this id.</summary>
        private static Task TapTabAsync(MainContentView main, int tabId) =>
            Ui(() => ViewTree.Tap(ViewTree.Find<RadBorder>(ViewTree.Find<TabsMenuView>(main), b => b.BindingContext is UITab t && t.ItemId == tabId)));

        /// <summary>The site the shown detail screen is about (none while a full-screen form is over it).</summary>
        private static Jobsite ShownSite(MainContentView main) =>
            ViewTree.All(main).OfType<AddEditJobsiteView>().Any() ? null :
            (ViewTree.All(main).OfType<JobsiteDetailView>().FirstOrDefault()?.BindingContext as JobsiteDetailViewModel)?.Jobsite;

        /// <summary>
        /// Returns the server record by id, or null once the site was deleted. SingleOrDefault
        /// throws if two records share the id.
        /// </summary>
        private static ApiStub.JobsiteRecord ServerSite(AppFixture app, int id)
        {
            lock (app.Api.State)
                return app.Api.State.Jobsites.SingleOrDefault(j => j.JobsiteID == id);
        }

        /// <summary>
        /// Both overloads return the same tuple shape, so a server record and a local row can be
        /// checked against one expected value.
        /// </summary>
        private static (decimal, decimal, byte) Coords(ApiStub.JobsiteRecord site) => (site.Latitude, site.Longitude, site.VerifyStatus);

        private static (decimal, decimal, byte) Coords(Jobsite site) => (site.Latitude, site.Longitude, site.VerifyStatus);

        /// <summary>Taps Verify on the detail screen and presses the verify dialog's buttons in turn.</summary>
        private static async Task VerifyAsync(JobsiteDetailView detail, params string[] buttons)
        {
            // Each button is pressed only once it is visible along with its parent and
            // grandparent. The dialog keeps every step's buttons in its tree and shows one section
            // at a time.
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(detail, c => c.Icon == "check")));
            foreach (var button in buttons)
            {
                await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is JobsiteVerifyDialog dialog
                    && ViewTree.All(dialog).OfType<Button>().Any(b => b.Text == button && ((View)b.Parent).IsVisible && ((View)b.Parent.Parent).IsVisible));
                await Ui(() => ViewTree.Find<Button>(PopupNavigation.Instance.PopupStack.Last(), b => b.Text == button).SendClicked());
            }
            // The helper returns only after the verify dialog has closed.
            await Until(() => !PopupNavigation.Instance.PopupStack.OfType<JobsiteVerifyDialog>().Any());
        }

        /// <summary>Swipes the row open, as the renderer reports it, and taps its delete icon.</summary>
        private static Task SwipeDeleteAsync(RSRRadListView list, string name) => Ui(() =>
        {
            // The cell index is taken from Rows, which walks the same TemplatedItems in the same
            // order.
            var cells = ((ITemplatedItemsView<Cell>)list.Content).TemplatedItems;
            // Each row cell's View is a SwipeView; its first left item holds the delete icon.
            var swipe = (SwipeView)((ViewCell)cells[Rows(list).ToList().FindIndex(r => r.name == name)]).View;
            ((ISwipeViewController)swipe).SendSwipeStarted(new SwipeStartedEventArgs(SwipeDirection.Right));
            ((ISwipeViewController)swipe).IsOpen = true;
            ((ISwipeViewController)swipe).SendSwipeEnded(new SwipeEndedEventArgs(SwipeDirection.Right, true));
            // The start, the open flag and the end are sent in the order a renderer reports a
            // right swipe; the delete icon is tapped after that.
            ViewTree.Tap(ViewTree.Find<IconInCircle>((SwipeItemView)swipe.LeftItems[0], c => c.Icon == "delete"));
        });

        private static Task<MainContentView> MainAsync(AppFixture app) =>
            Ui(() => ViewTree.Find<MainContentView>(AppStart.ShownPage(app.App)));

        /// <summary>
        /// Fields are matched by their EntryLabel, the localized label text, so tests pass the same
        /// resource strings.
        /// </summary>
        private static EntryWithIcon Field(Element form, string label) => ViewTree.Find<EntryWithIcon>(form, e => e.EntryLabel == label);

        /// <summary>Types into the form's field with this label.</summary>
        private static Task TypeAsync(Element form, string label, string text) =>
            Ui(() => { Field(form, label).FindByName<Entry>("Entry").Text = text; });

        /// <summary>Touches the field (its entry gains focus as the renderer reports it), picks the row in the AutoSuggest list and taps Select.</summary>
        private static async Task PickAsync(MainContentView main, Element form, string label, string item)
        {
            await Ui(() =>
            {
                // Setting IsFocused true and then false is how the renderer reports a touch on the
                // field; that touch opens the AutoSuggest view.
                var entry = Field(form, label).FindByName<Entry>("Entry");
                entry.SetValue(VisualElement.IsFocusedPropertyKey, true);
                entry.SetValue(VisualElement.IsFocusedPropertyKey, false);
            });
            await Ui(() =>
            {
                // The suggestion is chosen by its DisplayText, so an item that is not in the list
                // gives index -1.
                var suggestions = ViewTree.Find<AutoSuggestView>(main).FindByName<Xamarin.Forms.ListView>("SuggestionsListView");
                var items = suggestions.ItemsSource.Cast<AutoCompleteItem>().ToList();
                suggestions.NotifyRowTapped(items.FindIndex(i => i.DisplayText == item), null);
            });
            // While AutoSuggest is shown, the header's SaveButton acts as its Select.
            await TapSaveAsync(main);
            // The field should now show the picked display text.
            Assert.Equal(item, await Ui(() => Field(form, label).EntryText));
        }

        /// <summary>
        /// Save and Select are both this one RadBorder in the general header.
        /// </summary>
        private static RadBorder SaveButton(MainContentView main) => ViewTree.Find<GeneralHeader>(main).FindByName<RadBorder>("SaveButton");

        private static Task TapSaveAsync(MainContentView main) => Ui(() => ViewTree.Tap(SaveButton(main)));

        /// <summary>
        /// Enabled is judged only by Opacity == 1; any other opacity counts as disabled.
        /// </summary>
        private static Task<bool> SaveEnabledAsync(MainContentView main) => Ui(() => SaveButton(main).Opacity == 1);

        /// <summary>A tap on the header's back or close.</summary>
        private static Task TapBackAsync(MainContentView main) => Ui(() =>
        {
            var header = ViewTree.Find<GeneralHeader>(main);
            // Both the back label and the icon's parent are tapped in one step, covering whichever
            // of back or close the header is using.
            ViewTree.Tap(header.FindByName<Label>("BackButton"));
            ViewTree.Tap((View)header.FindByName<Label>("BackIcon").Parent);
        });

        /// <summary>Waits for the dialog on top of the popups and presses its button with this text.</summary>
        private static async Task AnswerAsync<TDialog>(string button) where TDialog : PopupPage
        {
            // The dialog reference is kept, so the final wait ends when that popup leaves the
            // stack, not when another popup of the same type is shown.
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is TDialog);
            var dialog = await Ui(() => PopupNavigation.Instance.PopupStack.Last());
            await Ui(() => ViewTree.Find<Button>(dialog, b => b.Text == button).SendClicked());
            await Until(() => !PopupNavigation.Instance.PopupStack.Contains(dialog));
        }

        /// <summary>The rows the Sites list shows: the site, its name and address labels and its icon with the marks.</summary>
        private static IEnumerable<(Jobsite site, string name, string address, IconInCircle icon)> Rows(RSRRadListView list)
        {
            // Rows is lazy and reads the live cells, so callers enumerate it inside Ui or in an
            // Until check.
            var cells = ((ITemplatedItemsView<Cell>)list.Content).TemplatedItems;
            for (var i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                // Name and address are the two labels of the only StackLayout whose children are
                // exactly two Labels.
                var labels = ViewTree.Find<StackLayout>(cell, l => l.Children.Count == 2 && l.Children.All(c => c is Label)).Children.Cast<Label>().ToList();
                // The marks sit on the "landscape" IconInCircle of each row.
                yield return ((Jobsite)cell.BindingContext, labels[0].Text, labels[1].Text, ViewTree.Find<IconInCircle>(cell, c => c.Icon == "landscape"));
            }
        }
    }
}
