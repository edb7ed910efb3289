/*
 * Drives the signed-in app through its own views to check service clients and equipment from start
 * to finish. Each test signs in through SignedInAsync, which clears leftover popups, starts an
 * AppFixture against the in-process server and waits for the first sync. Screens are then reached
 * with OpenAsync taps on the bottom menu, and results are read from bound view models, local
 * tables and the server's State. Reads and taps go through Ui so that they run on the app's main
 * thread, and waits poll with Until rather than sleeping for a fixed time. Persistence checks put
 * the first app to sleep and then start a second fixture with sameDataAs, which reuses the same
 * data folder and server.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Host;
using RapidServiceRequest.Droid;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.ViewModels.Dialogs;
using RapidServiceRequest.ViewModels.Equipment;
using RapidServiceRequest.ViewModels.ServiceClients;
using RapidServiceRequest.ViewModels.WorkRequests;
using RapidServiceRequest.Views;
using RapidServiceRequest.Views.Controls;
using RapidServiceRequest.Views.Dialogs;
using RapidServiceRequest.Views.Equipment;
using RapidServiceRequest.Views.ServiceClients;
using RapidServiceRequest.Views.WorkRequests;
using Rg.Plugins.Popup.Services;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static RapidServiceRequest.Tests.AppFixture;

namespace RapidServiceRequest.Tests
{
    // Service clients (list, add by activation code, detail, primary, remove) and
    // equipment (list, detail, documents), each from the app's start.
    public class ClientEquipmentJobsTests
    {
        [Fact]
        public async Task ClientsListMarksThePrimaryAndPullToRefreshPullsFromTheServer()
        {
            await using var app = await SignedInAsync();

            var list = await OpenAsync<ScListView>(app, UICommandType.ShowServiceClientsList);
            // The names are sorted because this test does not check the list's order, only which
            // clients the signed-in user has.
            Assert.Equal(new[] { "Summit Concrete Pumping", "Valley Pump Co" }, await Ui(() => Rows(list).Select(c => c.ServiceClientName).OrderBy(n => n).ToArray()));
            // Exactly one row shows the primary tag. Where more than one row is marked, the array
            // holds more than one name and the check fails.
            Assert.Equal(new[] { "Summit Concrete Pumping" }, await Ui(() => Rows(list).Where(c => PrimaryMarkShown(list, c)).Select(c => c.ServiceClientName).ToArray()));

            // The server gains a link for user 1 to client 503. The refresh below should merge it
            // in. Every access to State in these tests is made under this lock.
            lock (app.Api.State)
            {
                app.Api.State.Links.Add(new ApiStub.LinkRecord { UserID = 1, ServiceClientID = 503, ContractorID = 7003, ClientPersonID = 9003 });
            }
            // BeginRefresh on the inner ListView does what a pull-to-refresh gesture would do.
            await Ui(() => Inner(list).BeginRefresh());
            // The wait needs both the new row and the spinner to stop, so the check below sees the
            // list after the merge has finished.
            await Until(() => Rows(list).Any(c => c.ServiceClientName == "Metro Placing Services") && !Inner(list).IsRefreshing);
            // Single throws if the merge left no primary or marked two, so this checks that the
            // pull kept the existing choice.
            Assert.Equal("Summit Concrete Pumping", await Ui(() => Rows(list).Single(c => PrimaryMarkShown(list, c)).ServiceClientName));
        }

        [Fact]
        public async Task AddClientByActivationCodeLinksItAndBringsItsFormJobsAndEquipment()
        {
            await using var app = await SignedInAsync("bob@example.com", "Bob#2024x");
            lock (app.Api.State)
            {
                // This job for client 503 exists only on the server. It should reach the local
                // JobTable only once the client is linked (see the checks below).
                app.Api.State.Jobs.Add(new ApiStub.JobRecord
                {
                    ClientID = 503, ContractorID = 7003, ContactPersonID = 9003, PourID = 2503, JobsiteID = 3005, RequestStatus = "Upcoming",
                    JobStatus = "Ordered", JobDateClient = DateTime.Today.AddDays(2), JobsiteName = "Metro Depot"
                });
            }
            var list = await OpenAsync<ScListView>(app, UICommandType.ShowServiceClientsList);
            // This user starts with no linked clients, so the list shows its empty label.
            Assert.True(await Ui(() => list.FindByName<LinkLabel>("emptyLabel").IsVisible));

            await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(list, i => i.Icon == "add")));
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is ScAddDialog);
            var dialog = (ScAddDialog)PopupNavigation.Instance.PopupStack.Last();
            var vm = await Ui(() => (ScAddViewModel)dialog.BindingContext);

            // Typing into the entry starts the live check of the code. The wait below holds until
            // the icon turns "done" and the view model is no longer busy.
            await Ui(() => dialog.FindByName<RadEntry>("txb_ActivationCode").Text = "metro503");
            await Until(() => vm.ActivationCodeEntryIcon == "done" && !vm.IsBusy);
            // The code is stored upper-cased: "metro503" typed becomes "METRO503".
            Assert.Equal("METRO503", vm.ActivationCode);

            // Validate moves to the confirm step, and that step shows the client's name and its
            // customer's name.
            await Ui(() => Click(dialog, AppResources.Validate));
            await Until(() => vm.IsStepConfirmAdd && !vm.IsBusy);
            Assert.Equal(new[] { "Metro Placing Services", "Stone Masonry" }, await Ui(() => new[] { vm.ServiceClientName, vm.ServiceClientCustomerName }));
            Assert.Contains(await Ui(() => ViewTree.All(dialog.FindByName<StackLayout>("ConfirmAdd")).OfType<Label>().Select(l => l.Text).ToList()), t => t == "Metro Placing Services");

            // Confirming closes the dialog, and the new row appears in the list that is already
            // open.
            await Ui(() => Click(dialog, AppResources.ServiceClientAdd_ConfirmButton));
            await Until(() => PopupNavigation.Instance.PopupStack.Count == 0 && Rows(list).Any(c => c.ServiceClientName == "Metro Placing Services"));
            lock (app.Api.State)
            {
                // The server recorded the link under UserID 2 for client 503.
                Assert.Contains(app.Api.State.Links, l => l.UserID == 2 && l.ServiceClientID == 503);
            }
            var data = app.App.Data;
            // Adding the client also pulls its UI settings, the job seeded above and its equipment
            // sizes. As this user's only client it becomes the primary.
            Assert.NotEmpty(data.UiSettingTable.GetForServiceClientLocal(503, 7003));
            Assert.Contains(data.JobTable.GetAllLocal(), j => j.ClientID == 503 && j.PourID == 2503);
            Assert.Equal(new[] { "3 in Line Pump", "52 m Boom", "28 m Placing Boom" }.OrderBy(n => n), data.EquipmentSizeTable.GetAllLocal().Select(s => s.Name).OrderBy(n => n));
            Assert.Equal(503, data.ServiceClientTable.GetPrimary().ServiceClientID);
        }

        [Fact]
        public async Task AnUnknownActivationCodeShowsTheServersMessageAndLinksNothing()
        {
            await using var app = await SignedInAsync("bob@example.com", "Bob#2024x");
            var list = await OpenAsync<ScListView>(app, UICommandType.ShowServiceClientsList);
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(list, i => i.Icon == "add")));
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is ScAddDialog);
            var dialog = (ScAddDialog)PopupNavigation.Instance.PopupStack.Last();
            var vm = await Ui(() => (ScAddViewModel)dialog.BindingContext);

            await Ui(() => dialog.FindByName<RadEntry>("txb_ActivationCode").Text = "nosuch99");
            // A Validate tap while the live check runs is dropped (IsBusy is shared), so tap again until it is taken.
            await Until(() =>
            {
                // Validate is clicked only while the view model is idle and no alert is up, so
                // retries do not pile up alerts. The loop ends once the first alert appears.
                if (!vm.IsBusy && Alerts.Shown.Count == 0)
                {
                    Click(dialog, AppResources.Validate);
                }
                return Alerts.Shown.Count > 0;
            });
            // The alert text matches the app's resource text for the server message id
            // "rcam-4010".
            Assert.Equal(ServerMessage("rcam-4010"), Alerts.Shown[0].Message);
            // Two nulls would also pass the Equal above, so this makes sure the text was actually
            // found.
            Assert.False(string.IsNullOrEmpty(Alerts.Shown[0].Message));
            // Answers the alert as a user's OK would, so the code that awaits it can go on and
            // clear IsBusy.
            Alerts.Shown[0].SetResult(true);
            await Until(() => !vm.IsBusy);
            // A rejected code leaves the dialog on the entry step, with the entry icon back to
            // "code".
            Assert.True(vm.IsStepEnterActivationCode);
            Assert.Equal("code", vm.ActivationCodeEntryIcon);
            lock (app.Api.State)
            {
                Assert.DoesNotContain(app.Api.State.Links, l => l.UserID == 2);
            }
            // Closing the dialog must leave no client in the local table, since nothing was
            // linked.
            await Ui(() => Click(dialog, AppResources.Close));
            await Until(() => PopupNavigation.Instance.PopupStack.Count == 0);
            Assert.Empty(app.App.Data.ServiceClientTable.GetAllLocal());
        }

        [Fact]
        public async Task ClientDetailShowsContactsOpensDialerMailMapAndRequestOpensTheWizardForIt()
        {
            await using var app = await SignedInAsync();
            var list = await OpenAsync<ScListView>(app, UICommandType.ShowServiceClientsList);
            // Opens the detail the way a tap on the "Valley Pump Co" row would.
            await Ui(() => TapRow(list, "Valley Pump Co"));
            await Until(() => Screen<ScDetailView>(app) != null);
            var detail = await Ui(() => Screen<ScDetailView>(app));

            // Only visible blocks are read, in tree order. The first eight are the client's
            // address, phone and mail, then the customer's name, address, phone, mail and type.
            var blocks = await Ui(() => ViewTree.All(detail).OfType<IconWithTextDisplayBlock>().Where(b => b.IsVisible).Select(b => b.Text).ToList());
            Assert.Equal(new[]
            {
                "45 River Rd, Springfield, IL 62703", "+1 217 555 0600", "orders@valleypump.example",
                "Acme Builders", "1 Acme Way, Springfield, IL 62701", "+1 217 555 0101", "office@acme.example", "General Contractor"
            }, blocks.Take(8));
            // The first Label in the detail's tree holds the client's name.
            Assert.Equal("Valley Pump Co", await Ui(() => ViewTree.Find<Label>(detail).Text));

            // The list of opened URIs is shared by the whole process, so it is emptied first. The
            // count below then holds only these three taps.
            lock (Launcher.OpenedUris)
            {
                Launcher.OpenedUris.Clear();
            }
            // The taps go in this order: phone, then mail, then address. The sequence check below
            // depends on that order.
            foreach (var text in new[] { "+1 217 555 0600", "orders@valleypump.example", "45 River Rd, Springfield, IL 62703" })
            {
                await Ui(() => TapBlock(detail, text));
            }
            await Until(() => Launcher.OpenedUris.Count == 3);
            // The address goes into the geo query escaped by Uri.EscapeDataString, so each space
            // becomes %20 and each comma %2C.
            Assert.Equal(new[] { "tel:+1 217 555 0600", "mailto:orders@valleypump.example", "geo:0,0?q=" + Uri.EscapeDataString("45 River Rd, Springfield, IL 62703") },
                Launcher.OpenedUris);

            // The "playlist_add" icon on the detail opens the work request wizard for the client
            // being shown.
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(detail, i => i.Icon == "playlist_add")));
            await Until(() => Screen<WorkRequestWizardView>(app) != null);
            var wizard = await Ui(() => (WorkRequestWizardViewModel)Screen<WorkRequestWizardView>(app).BindingContext);
            // The wizard's ServiceClient is set after the view appears, so the test waits for it
            // before reading the ID.
            await Until(() => wizard.ServiceClient != null);
            Assert.Equal(502, wizard.ServiceClient.ServiceClientID);
        }

        [Fact]
        public async Task LongPressSetsThePrimaryWhichIsStoredAndUsedByTheWizardsPlus()
        {
            await using var first = await SignedInAsync();
            var list = await OpenAsync<ScListView>(first, UICommandType.ShowServiceClientsList);
            // SendItemHold acts as a long press on the "Valley Pump Co" row, which asks to confirm
            // making it the primary.
            await Ui(() => RadList(list).SendItemHold(Rows(list).Single(c => c.ServiceClientName == "Valley Pump Co")));
            await ConfirmAsync();
            await Until(() => Rows(list).Single(c => PrimaryMarkShown(list, c)).ServiceClientName == "Valley Pump Co");
            // The choice is written to the local ServiceClientTable as well as shown in the list.
            Assert.Equal(502, first.App.Data.ServiceClientTable.GetPrimary().ServiceClientID);
            // A pull from the server merges the clients again and keeps the choice.
            await Ui(() => Inner(list).BeginRefresh());
            await Until(() => !Inner(list).IsRefreshing);
            Assert.Equal("Valley Pump Co", await Ui(() => Rows(list).Single(c => PrimaryMarkShown(list, c)).ServiceClientName));
            // The first app is put to sleep, which stops its sync, before a second app is started
            // on the same data folder.
            await first.SleepAsync();

            await using var second = await StartAsync(sameDataAs: first);
            // The second start opens straight on MainPage, so the sign-in itself was kept on disk.
            Assert.IsType<MainPage>(second.Shown);
            var requests = await OpenAsync<JobListView>(second, UICommandType.ShowRequests);
            // "Add" on the job list opens the wizard, which should preselect the stored primary,
            // 502.
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconInCircle>(requests, i => i.Icon == "add")));
            await Until(() => Screen<WorkRequestWizardView>(second) != null);
            var wizard = await Ui(() => (WorkRequestWizardViewModel)Screen<WorkRequestWizardView>(second).BindingContext);
            await Until(() => wizard.ServiceClient != null);
            Assert.Equal(502, wizard.ServiceClient.ServiceClientID);
            // Exactly one local client carries IsPrimary after the restart.
            Assert.Equal(new[] { 502 }, second.App.Data.ServiceClientTable.GetAllLocal().Where(c => c.IsPrimary).Select(c => c.ServiceClientID));
        }

        [Fact]
        public async Task SwipeRemoveUnlinksTheClientDropsItsLocalDataAndMovesThePrimary()
        {
            await using var app = await SignedInAsync();
            var data = app.App.Data;
            // One local WorkRequestSync row per client. The removal should delete only 501's row
            // (checked near the end).
            data.WorkRequestSyncTable.InsertItemLocal(new WorkRequestSync { LocalServiceClientID = 501, LocalServiceClientContractorID = 7001 });
            data.WorkRequestSyncTable.InsertItemLocal(new WorkRequestSync { LocalServiceClientID = 502, LocalServiceClientContractorID = 7002 });
            var list = await OpenAsync<ScListView>(app, UICommandType.ShowServiceClientsList);

            await Ui(() =>
            {
                // Starting and ending a rightward swipe opens the cell's LeftItems, and the delete
                // icon inside them asks for confirmation.
                var swipe = (SwipeView)Cell(list, Rows(list).Single(c => c.ServiceClientName == "Summit Concrete Pumping"));
                ((ISwipeViewController)swipe).SendSwipeStarted(new SwipeStartedEventArgs(SwipeDirection.Right));
                ((ISwipeViewController)swipe).SendSwipeEnded(new SwipeEndedEventArgs(SwipeDirection.Right, true));
                ViewTree.Tap(ViewTree.Find<IconInCircle>((Element)swipe.LeftItems[0], i => i.Icon == "delete"));
            });
            await ConfirmAsync();
            // The wait needs both one row left and the confirmation closed.
            await Until(() => Rows(list).Length == 1 && PopupNavigation.Instance.PopupStack.Count == 0);

            // Removing the primary moves the mark to the remaining client.
            Assert.Equal("Valley Pump Co", await Ui(() => Rows(list).Single(c => PrimaryMarkShown(list, c)).ServiceClientName));
            lock (app.Api.State)
            {
                Assert.DoesNotContain(app.Api.State.Links, l => l.UserID == 1 && l.ServiceClientID == 501);
            }
            Assert.Equal(new[] { 502 }, data.ServiceClientTable.GetAllLocal().Select(c => c.ServiceClientID));
            Assert.Empty(data.UiSettingTable.GetForServiceClientLocal(501, 7001));
            Assert.NotEmpty(data.UiSettingTable.GetForServiceClientLocal(502, 7002));
            Assert.DoesNotContain(data.JobTable.GetAllLocal(), j => j.ClientID == 501);
            Assert.Contains(data.JobTable.GetAllLocal(), j => j.ClientID == 502);
            Assert.Equal(new[] { 502 }, data.WorkRequestSyncTable.GetAllLocal().Select(r => r.LocalServiceClientID));
            // "32 m Boom" belongs to Summit Concrete Pumping alone (see the equipment detail
            // test), so dropping that client drops the size.
            Assert.DoesNotContain(data.EquipmentSizeTable.GetAllLocal(), e => e.Name == "32 m Boom");
            Assert.Equal(502, data.ServiceClientTable.GetPrimary().ServiceClientID);
        }

        [Fact]
        public async Task EquipmentListShowsTheClientsCategoriesKeepsExpandStateAndRefreshesFromTheServer()
        {
            // Preferences are held in one static dictionary for the whole process. Keys left by
            // earlier tests would make a category start out expanded.
            foreach (var id in new[] { 10, 20, 30 })
            {
                Preferences.Remove($"equip_expand_{id}");
            }
            await using var first = await SignedInAsync();
            var view = await OpenAsync<EquipmentView>(first, UICommandType.ShowEquipment);
            await Until(() => Categories(view).Count == 2);
            // Each category's text is its first non-empty header label, then its count tag, for
            // example "Boom Pumps" and "3" give "Boom Pumps 3".
            Assert.Equal(new[] { "Boom Pumps 3", "Line Pumps 2" }, await Ui(() => Categories(view).Select(e => CategoryText(e)).ToArray()));
            Assert.Equal(new[] { "28 m Boom", "32 m Boom", "42 m Boom" }, await Ui(() => SizeNames(Categories(view)[0])));
            Assert.False(await Ui(() => Categories(view)[0].IsExpanded));

            // A tap on the header both expands the category and stores "equip_expand_10" as true.
            await Ui(() => TapHeader(Categories(view)[0]));
            Assert.True(await Ui(() => Categories(view)[0].IsExpanded));
            Assert.True(Preferences.Get("equip_expand_10", false));

            lock (first.Api.State)
            {
                // Adds client 501 to one more server-side equipment entry, so the next refresh
                // brings a third category.
                first.Api.State.Equipment[0].SubTypes[2].SubTypes[0].ClientIDs.Add(501);
            }
            var refresh = await Ui(() => ViewTree.Find<RefreshView>(view));
            // Setting IsRefreshing to true starts the refresh as a pull would. The wait below ends
            // when the view clears it.
            await Ui(() => refresh.IsRefreshing = true);
            await Until(() => Categories(view).Count == 3 && !refresh.IsRefreshing);
            Assert.Equal("Placing Booms 1", await Ui(() => CategoryText(Categories(view)[2])));
            await first.SleepAsync();

            // The second app reuses the data folder, and the static Preferences keep the expand
            // state.
            await using var second = await StartAsync(sameDataAs: first);
            view = await OpenAsync<EquipmentView>(second, UICommandType.ShowEquipment);
            await Until(() => Categories(view).Count == 3);
            // Only the category expanded in the first run comes back expanded.
            Assert.Equal(new[] { true, false, false }, await Ui(() => Categories(view).Select(e => e.IsExpanded).ToArray()));
            await Ui(() => TapHeader(Categories(view)[0]));
            Assert.False(await Ui(() => Categories(view)[0].IsExpanded));
            // The default here is true, so false can only come from the value written by the
            // collapsing tap.
            Assert.False(Preferences.Get("equip_expand_10", true));
        }

        [Fact]
        public async Task EquipmentDetailShowsCategoryNameDescriptionDocumentsAndClients()
        {
            await using var app = await SignedInAsync();
            var detail = await OpenSizeAsync(app, "32 m Boom");
            // The blocks read, in order, the category, the size name, the description, the
            // document title and the client that has the size.
            Assert.Equal(new[] { "Boom Pumps", "32 m Boom", "Vertical reach 32 m", "32 m boom spec sheet", "Summit Concrete Pumping" }, await Ui(() => Blocks(detail)));
            // The client's block shows its customer in SubText.
            Assert.Equal("Acme Builders", await Ui(() => ViewTree.Find<IconWithTextDisplayBlock>(detail, b => b.Text == "Summit Concrete Pumping").SubText));
        }

        // Screens of apps started earlier in this process may still listen for downloads (MessagingCenter keeps
        // them until collected), so an open or an alert can be counted more than once: the tests wait for one.
        [Fact]
        public async Task OpeningADocumentDownloadsItOnceAndOpensTheStoredFile()
        {
            await using var app = await SignedInAsync();
            var detail = await OpenSizeAsync(app, "32 m Boom");
            string seedFile;
            lock (app.Api.State)
            {
                // The source file in the seed folder, so its bytes can be compared with the
                // downloaded copy.
                seedFile = System.IO.Path.Combine(app.Api.State.SeedFolder, app.Api.State.BlobFiles["spec-32m-boom"]);
            }
            // The opened-files list is shared by the whole process. Clearing it makes the count
            // below belong to this tap.
            ClearOpenedFiles();

            await Ui(() => TapBlock(detail, "32 m boom spec sheet"));
            await Until(() => Launcher.OpenedFiles.Count > 0);
            var blob = app.App.Data.BlobTable.FindByKey("spec-32m-boom");
            Assert.Equal((int)BlobDownloadState.Downloaded, blob.DownloadState);
            // Distinct folds any repeated opens, so the check is that only the stored file was
            // opened.
            Assert.Equal(new[] { blob.FullFilePath }, Launcher.OpenedFiles.Distinct());
            // Downloads are stored as DataPath/equipment/<blob ID>.pdf.
            Assert.Equal(System.IO.Path.Combine(Settings.Instance.DataPath, "equipment", blob.ID + ".pdf"), blob.FullFilePath);
            Assert.Equal(System.IO.File.ReadAllBytes(seedFile), System.IO.File.ReadAllBytes(blob.FullFilePath));

            // The second tap opens the stored file; the store no longer has it, so a download would fail.
            lock (app.Api.State)
            {
                app.Api.State.BlobFiles.Clear();
            }
            ClearOpenedFiles();
            await Ui(() => TapBlock(detail, "32 m boom spec sheet"));
            await Until(() => Launcher.OpenedFiles.Count > 0);
            Assert.Equal(new[] { blob.FullFilePath }, Launcher.OpenedFiles.Distinct());
            // No alert shows that no download was tried, since it would have failed with the store
            // empty.
            Assert.Empty(Alerts.Shown);
        }

        [Fact]
        public async Task AMissingBlobShowsTheBlobErrorAndALaterTapDownloadsAgain()
        {
            await using var app = await SignedInAsync();
            var detail = await OpenSizeAsync(app, "32 m Boom");
            string file;
            lock (app.Api.State)
            {
                // The store's entry is kept so it can be put back for the retry below.
                file = app.Api.State.BlobFiles["spec-32m-boom"];
                app.Api.State.BlobFiles.Clear();
            }
            ClearOpenedFiles();

            await Ui(() => TapBlock(detail, "32 m boom spec sheet"));
            await Until(() => Alerts.Shown.Count > 0);
            // Every alert raised, including repeats, must be the blob error.
            Assert.All(Alerts.Shown.ToList(), a => Assert.Equal((AppResources.BlobError_Title, AppResources.BlobError_Message), (a.Title, a.Message)));
            // Each alert is answered, so none is left waiting.
            Alerts.Shown.ToList().ForEach(a => a.SetResult(true));
            // The failure puts the blob back to NotDownloaded, which lets a later tap try again.
            Assert.Equal((int)BlobDownloadState.NotDownloaded, app.App.Data.BlobTable.FindByKey("spec-32m-boom").DownloadState);
            Assert.Empty(Launcher.OpenedFiles);

            lock (app.Api.State)
            {
                app.Api.State.BlobFiles["spec-32m-boom"] = file;
            }
            await Ui(() => TapBlock(detail, "32 m boom spec sheet"));
            // With the entry back in place, the second tap downloads and opens the file.
            await Until(() => Launcher.OpenedFiles.Count > 0);
        }

        [Fact]
        public async Task ADownloadCutShortByTheAppEndingIsDownloadedAgainAfterARestart()
        {
            await using var first = await SignedInAsync();
            // Puts the blob in the Downloading state, as an app that ends in the middle of a
            // download would leave it.
            Assert.True(first.App.Data.BlobTable.UpdateDownloadStateToDownloading(first.App.Data.BlobTable.FindByKey("spec-32m-boom")));
            await first.SleepAsync();

            await using var second = await StartAsync(sameDataAs: first);
            var detail = await OpenSizeAsync(second, "32 m Boom");
            ClearOpenedFiles();
            await Ui(() => TapBlock(detail, "32 m boom spec sheet"));
            await Until(() => Launcher.OpenedFiles.Count > 0);
            // After the restart the leftover Downloading state did not block the tap, and the blob
            // ends up downloaded.
            Assert.Equal((int)BlobDownloadState.Downloaded, second.App.Data.BlobTable.FindByKey("spec-32m-boom").DownloadState);
        }

        [Fact]
        public async Task PullingEitherListOfflineEndsTheSpinnerWithTheNoNetworkToast()
        {
            await using var app = await SignedInAsync();
            var list = await OpenAsync<ScListView>(app, UICommandType.ShowServiceClientsList);
            // NetworkAccess is static, so the finally block below sets it back for later tests.
            Connectivity.NetworkAccess = NetworkAccess.None;
            try
            {
                await Ui(() => Inner(list).BeginRefresh());
                await Until(() => !Inner(list).IsRefreshing && Toasts().Contains(AppResources.NoNetworkErrorMessage));
                // The failed pull leaves the two clients already held locally.
                Assert.Equal(2, await Ui(() => Rows(list).Length));
                // Removes the first toast, so the check below sees a toast raised by the equipment
                // refresh and not the old one.
                await PopupNavigation.Instance.PopAllAsync();

                var equipment = await OpenAsync<EquipmentView>(app, UICommandType.ShowEquipment);
                var refresh = await Ui(() => ViewTree.Find<RefreshView>(equipment));
                await Ui(() => refresh.IsRefreshing = true);
                await Until(() => !refresh.IsRefreshing && Toasts().Contains(AppResources.NoNetworkErrorMessage));
                // The offline equipment pull keeps the two categories already loaded.
                Assert.Equal(2, await Ui(() => Categories(equipment).Count));
            }
            finally
            {
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }
        }

        // ---- helpers ----

        private static string[] Toasts() =>
            PopupNavigation.Instance.PopupStack.OfType<ToastDialog>().Select(t => t.FindByName<Label>("MessageLabel").Text).ToArray();

        /// <summary>
        /// Launcher.OpenedFiles is locked here as well as where the tests read it.
        /// </summary>
        private static void ClearOpenedFiles()
        {
            lock (Launcher.OpenedFiles)
            {
                Launcher.OpenedFiles.Clear();
            }
        }

        /// <summary>From the bottom menu: Equipment, then a tap on the size's row.</summary>
        private static async Task<EquipmentDetailView> OpenSizeAsync(AppFixture app, string size)
        {
            // Waits for the size's frame, then taps the one that has a gesture recognizer, since
            // more than one frame can be bound to the same size.
            var view = await OpenAsync<EquipmentView>(app, UICommandType.ShowEquipment);
            await Until(() => ViewTree.All(view).OfType<Frame>().Any(f => (f.BindingContext as EquipmentSize)?.Name == size));
            await Ui(() => ViewTree.Tap(ViewTree.Find<Frame>(view, f => (f.BindingContext as EquipmentSize)?.Name == size && f.GestureRecognizers.Count > 0)));
            // Waits until the detail's view model holds this size, so a detail screen still
            // showing another size is not returned.
            await Until(() => (Screen<EquipmentDetailView>(app)?.BindingContext as EquipmentDetailViewModel)?.Equipment?.Name == size);
            return await Ui(() => Screen<EquipmentDetailView>(app));
        }

        private static string[] Blocks(Element root) =>
            ViewTree.All(root).OfType<IconWithTextDisplayBlock>().Where(b => b.IsVisible).Select(b => b.Text).ToArray();

        /// <summary>
        /// Every RadExpander under "sl_Categories", in tree order; each is one category.
        /// </summary>
        private static System.Collections.Generic.List<RadExpander> Categories(EquipmentView view) =>
            ViewTree.All(view.FindByName<StackLayout>("sl_Categories")).OfType<RadExpander>().ToList();

        /// <summary>
        /// Takes the first non-empty header label and adds the CountLabel's TagText, joined by one
        /// space.
        /// </summary>
        private static string CategoryText(RadExpander category) =>
            string.Join(" ", ViewTree.All(category.Header).OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t)).Take(1)
                .Concat(new[] { ViewTree.Find<CountLabel>(category.Header).TagText }));

        /// <summary>
        /// Reads the names from the bindable layout's ItemsSource, not from the children it has
        /// built.
        /// </summary>
        private static string[] SizeNames(RadExpander category) =>
            ((IEnumerable)BindableLayout.GetItemsSource(ViewTree.Find<StackLayout>((Element)category.Content))).Cast<EquipmentSize>().Select(s => s.Name).ToArray();

        /// <summary>A tap on a category header, as LongPressEnabledFrame's renderer delivers it.</summary>
        private static void TapHeader(RadExpander category)
        {
            // Runs the frame's TappedCommand with its TappedParameter, which is what a tap on the
            // frame passes.
            var frame = ViewTree.Find<LongPressEnabledFrame>(category.Header);
            frame.TappedCommand.Execute(frame.TappedParameter);
        }

        /// <summary>Answers the confirmation dialog on top of the popup stack with its confirm button.</summary>
        private static async Task ConfirmAsync()
        {
            // Waits until a ConfirmationDialog is on top of the popup stack, then clicks the
            // button whose text is the view model's ConfirmButtonText.
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is ConfirmationDialog);
            await Ui(() =>
            {
                var dialog = PopupNavigation.Instance.PopupStack.Last();
                Click(dialog, ((ConfirmationDialogViewModel)dialog.BindingContext).ConfirmButtonText);
            });
        }

        private static void TapRow(ScListView view, string name)
        {
            // The row's position in ItemsSource is the index that NotifyRowTapped expects.
            var client = Rows(view).Single(c => c.ServiceClientName == name);
            Inner(view).NotifyRowTapped(Array.IndexOf(Rows(view), client));
        }

        /// <summary>A tap on the text of the display block showing this text.</summary>
        private static void TapBlock(Element root, string text)
        {
            // The tap goes to the block's StackLayout that has a gesture recognizer, which is the
            // part a finger would hit.
            var block = ViewTree.Find<IconWithTextDisplayBlock>(root, b => b.Text == text);
            ViewTree.Tap(ViewTree.Find<StackLayout>(block, s => s.GestureRecognizers.Count > 0));
        }

        /// <summary>The app's text for a server MessageID (APIMessages.resx).</summary>
        private static string ServerMessage(string id) =>
            new System.Resources.ResourceManager("RapidServiceRequest.Resx.APIMessages", typeof(RSRApp).Assembly).GetString(id);

        /// <summary>Clicks the visible button with this text, as its renderer would.</summary>
        private static void Click(Element root, string text) =>
            ((IButtonController)ViewTree.Find<Button>(root, b => b.Text == text && IsShown(b))).SendClicked();

        /// <summary>
        /// A button counts as shown only if it and every parent up the tree is visible, so a button
        /// inside a hidden step does not count.
        /// </summary>
        private static bool IsShown(VisualElement view)
        {
            for (Element e = view; e != null; e = e.Parent)
            {
                if (e is VisualElement v && !v.IsVisible)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>A fresh start, signed in through AuthPage, once the first sync has merged the user's data.</summary>
        private static async Task<AppFixture> SignedInAsync(string user = "alice@example.com", string password = "Alice#2024")
        {
            // Popups are kept by a static stack, so ones left by an earlier test are removed
            // first.
            await PopupNavigation.Instance.PopAllAsync();
            var app = await StartAsync();
            await StartTests.SignInAsync(app, user, password);
            // Sign-in is complete once the shown page is MainPage.
            await Until(() => AppStart.ShownPage(app.App) is MainPage);
            // The first sync after sign-in ends with the jobsite types.
            await Until(() => app.App.Data.JobsiteTypeTable.GetAllLocal().Count > 0);
            return app;
        }

        /// <summary>
        /// The first element of type T anywhere in the shown page's tree, or null if there is none.
        /// </summary>
        private static T Screen<T>(AppFixture app) where T : Element =>
            ViewTree.All(AppStart.ShownPage(app.App)).OfType<T>().FirstOrDefault();

        /// <summary>Taps the bottom-menu tab that sends the given command and waits for its screen.</summary>
        private static async Task<T> OpenAsync<T>(AppFixture app, UICommandType tab) where T : Element
        {
            // Finds the menu's RadBorder whose TapGestureRecognizer has this command as its
            // CommandParameter, and taps it.
            await Ui(() =>
            {
                var menu = Screen<MenuView>(app);
                ViewTree.Tap(ViewTree.Find<RadBorder>(menu, b => b.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => Equals(t.CommandParameter, tab))));
            });
            // The screen is built after the tap, so the test waits for it before returning it.
            await Until(() => Screen<T>(app) != null);
            return await Ui(() => Screen<T>(app));
        }

        private static RSRRadListView RadList(ScListView view) => view.FindByName<RSRRadListView>("ListView");

        /// <summary>
        /// The RSRRadListView's Content is the ListView whose ItemsSource and refresh these tests
        /// drive.
        /// </summary>
        private static ListView Inner(ScListView view) => (ListView)RadList(view).Content;

        /// <summary>
        /// A snapshot of the rows in ItemsSource order. TapRow and Cell use its indexes to find the
        /// matching row.
        /// </summary>
        private static ServiceClient[] Rows(ScListView view) => ((IEnumerable)Inner(view).ItemsSource).Cast<ServiceClient>().ToArray();

        /// <summary>The row's cell as the list builds it.</summary>
        private static View Cell(ScListView view, ServiceClient client)
        {
            // TemplatedItems is indexed in the same order as ItemsSource, so the row's index picks
            // out its cell.
            var list = Inner(view);
            var cell = (ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[Array.IndexOf(Rows(view), client)];
            return cell.View;
        }

        /// <summary>
        /// The primary is marked by the TagLabel in the row's cell being visible.
        /// </summary>
        private static bool PrimaryMarkShown(ScListView view, ServiceClient client) =>
            ViewTree.Find<TagLabel>(Cell(view, client)).IsVisible;
    }
}
