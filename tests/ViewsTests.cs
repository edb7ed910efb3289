/*
 * Walks a started app across every page and each view MainContentView routes to, by firing the
 * handlers, commands and row taps a user would trigger. Each shown view is then materialized,
 * which creates and counts list rows, bindable-layout children and ViewCell contents. While the
 * walk runs, exceptions raised through Platform.UnhandledException are collected. If the walk
 * fails, they are rethrown with that failure; otherwise they must be empty. Shown waits for the
 * topmost view of the expected type, using Top. Fire finds a control by the name of its handler,
 * through reflection on private event fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Droid;
using RapidServiceRequest.Host;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Views;
using RapidServiceRequest.Views.Auth;
using RapidServiceRequest.Views.AutoSuggest;
using RapidServiceRequest.Views.Controls;
using RapidServiceRequest.Views.Documnets;
using RapidServiceRequest.Views.Equipment;
using RapidServiceRequest.Views.Home;
using RapidServiceRequest.Views.Jobsites;
using RapidServiceRequest.Views.Payments;
using RapidServiceRequest.Views.Profile;
using RapidServiceRequest.Views.ServiceClients;
using RapidServiceRequest.Views.Support;
using RapidServiceRequest.Views.WorkRequests;
using Xamarin.Forms;
using Xunit;
using static RapidServiceRequest.Tests.AppFixture;

namespace RapidServiceRequest.Tests
{
    // Every page and every view MainContentView routes to is built with the application resources,
    // reached the way the app reaches it, and its list rows and templates are created.
    public class ViewsTests
    {
        [Fact]
        public async Task EveryPageAndRoutedViewIsBuiltWithItsTemplates()
        {
            var faults = new List<Exception>();
            // Kept in a variable so the same delegate can be removed in finally. It is attached
            // before StartAsync, so faults during start are collected too.
            Action<Exception> onFault = faults.Add;
            Platform.UnhandledException += onFault;
            try
            {
                await using var app = await StartAsync();
                // Re-reads the shown page on every call, because navigation replaces it.
                Page Page() => AppStart.ShownPage(app.App);

                // AuthPage -> forgot password -> ResetPasswordPage -> back -> sign in -> MainPage.
                Assert.IsType<AuthPage>(app.Shown);
                // Fire throws InvalidOperationException if no control runs the named handler, so
                // renaming a handler on the page breaks this step.
                await Ui(() => Fire(Page(), "ForgotPasswordButton_Clicked"));
                await Until(() => Page() is ResetPasswordPage);
                await Ui(() => Materialize(Page()));
                await Ui(() => Page().SendBackButtonPressed());
                await Until(() => Page() is AuthPage);
                await StartTests.SignInAsync(app);
                await Until(() => Page() is MainPage);
                var main = await Ui(() => Page().FindByName<MainContentView>("MainContent"));
                var header = await Ui(() => main.FindByName<GeneralHeader>("Header"));
                var menu = await Ui(() => main.FindByName<MenuView>("Menu"));
                // Goes back the way the header's back tap does, through MainContentView's routing.
                Task Back() => Ui(() => main.RouteHeaderBackTapCommand());

                // Home: its panels fill with the seeded job cards (confirm and verify).
                var home = await Shown<HomeView>(main);
                // Materialize is rerun on every poll so cells built from data that arrives late
                // are counted. The step needs exactly two buttons in all that carry the confirm or
                // verify text.
                await Until(() => Materialize(home).OfType<IconButton>().Count(b =>
                    b.Text == AppResources.ConfirmCapitalized || b.Text == AppResources.VerifyLocationCapitalized) == 2, 20);

                // Home -> the request list with rows on every tab; a completed row and an active row.
                await Ui(() => Fire(home, "CompletedRequests_Tapped"));
                var jobs = await Shown<JobListView>(main);
                // All four tab lists must hold items first. With empty lists Materialize would
                // build no rows, and NotifyRowTapped(0) below would have no row to tap.
                await Until(() => new[] { "ActiveListView", "UpcomingListView", "CompletedListView", "PendingListView" }
                    .All(name => jobs.FindByName<ListView>(name).ItemsSource?.Cast<object>().Any() == true));
                await Ui(() => Materialize(jobs));
                await Ui(() => jobs.FindByName<ListView>("CompletedListView").NotifyRowTapped(0));
                await Shown<CompletedJobDetailsView>(main);
                await Back();
                await Shown<JobListView>(main);
                await Ui(() => jobs.FindByName<ListView>("ActiveListView").NotifyRowTapped(0));
                await Shown<JobDetailsView>(main);

                // Sites -> a site's details and its requests tab -> its edit form.
                await Ui(() => menu.SendCommand(menu, UICommandType.ShowJobsites));
                var sites = await Shown<JobsitesView>(main);
                await Until(() => Materialize(sites).OfType<ViewCell>().Any());
                // The ListView sits in the Content of RSRRadListView; the cast throws if that
                // content is something else.
                await Ui(() => ((ListView)sites.FindByName<RSRRadListView>("ListView").Content).NotifyRowTapped(0));
                var site = await Shown<JobsiteDetailView>(main);
                // Selects the last tab of the tab menu. The next step then waits for the requests
                // tab's list to fill.
                await Ui(() => main.RouteTabsMenuTapCommand(new TabMenuTapCommandArg(main.TabsMenuItems.Last())));
                await Until(() => Materialize(site).OfType<JobsiteRequestsTabView>().Single()
                    .FindByName<ListView>("JobsListView").ItemsSource?.Cast<object>().Any() == true, 20);
                await Ui(() => Materialize(site));
                await Ui(() => Fire(site, "EditButton_Tapped"));
                await Shown<AddEditJobsiteView>(main);
                await Back();
                await Shown<JobsiteDetailView>(main);

                // Profile and the screens it opens.
                await Ui(() => Fire(header, "ProfileButton_Tapped"));
                var profile = await Shown<ProfileView>(main);
                // The handlers are fired on the profile view found earlier, so the edit, password
                // and documents screens open in turn with no Back between them. Only Documents is
                // closed before Payments.
                await Ui(() => Fire(profile, "EditProfileButton_Tapped"));
                await Shown<ProfileEditView>(main);
                await Ui(() => Fire(profile, "ChangePasswordButton_Tapped"));
                await Shown<ChangePasswordView>(main);
                await Ui(() => Fire(profile, "DocumentsButton_Tapped"));
                await Shown<DocumentsView>(main);
                await Back();
                await Shown<ProfileView>(main);
                await Ui(() => Fire(profile, "PaymentsButton_Tapped"));
                await Shown<PaymentsView>(main);

                // Clients -> a client -> a new request (its field rows) -> the client picker.
                await Ui(() => menu.SendCommand(menu, UICommandType.ShowServiceClientsList));
                var clients = await Shown<ScListView>(main);
                await Until(() => Materialize(clients).OfType<ViewCell>().Any());
                await Ui(() => ((ListView)clients.FindByName<RSRRadListView>("ListView").Content).NotifyRowTapped(0));
                var client = await Shown<ScDetailView>(main);
                // The handler named RequestEquipmentSize on the client view opens the request
                // wizard.
                await Ui(() => Fire(client, "RequestEquipmentSize"));
                var wizard = await Shown<WorkRequestWizardView>(main);
                // Waits until the details tab has a binding context and the view model is no
                // longer busy, so the field rows are built from loaded data when materialized.
                await Until(() => Materialize(wizard).OfType<WorkRequestWizardDetailsTabView>().Any(t => t.BindingContext != null)
                    && !((ViewModels.WorkRequests.WorkRequestWizardViewModel)wizard.BindingContext).IsBusy, 20);
                await Ui(() => Materialize(wizard));
                await Ui(() => Fire(wizard, "ServiceClientEdit_Tapped"));
                await Shown<AutoSuggestView>(main);

                // Equipment -> a size's details.
                await Ui(() => menu.SendCommand(menu, UICommandType.ShowEquipment));
                var equipment = await Shown<EquipmentView>(main);
                // Size tiles have no named handler to fire, so they are found by the tap gesture
                // whose Command is the view model's ItemTapCommand. SendTapped then runs that
                // command.
                var sizeTap = ((ViewModels.EquipmentViewModel)equipment.BindingContext).ItemTapCommand;
                await Until(() => Materialize(equipment).OfType<View>().Any(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.Command == sizeTap)));
                await Ui(() =>
                {
                    var view = Materialize(equipment).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.Command == sizeTap));
                    view.GestureRecognizers.OfType<TapGestureRecognizer>().First(t => t.Command == sizeTap).SendTapped(view);
                });
                await Shown<EquipmentDetailView>(main);

                // Support and the document viewer, which nothing in the app opens yet, by their commands.
                await Ui(() => main.ProcessCommand(main, new UICommand(UICommandType.ShowSupport)));
                await Shown<SupportView>(main);
                await Ui(() => main.ProcessCommand(main, new ShowWebViewUICommand(UICommandType.ShowWebView, "spec.pdf", "Spec", "picture_as_pdf")));
                // Views.WebView is named in full, apart from Xamarin.Forms.WebView.
                await Shown<Views.WebView>(main);

                // Back to Home.
                await Ui(() => menu.SendCommand(menu, UICommandType.ShowHome));
                await Shown<HomeView>(main);
            }
            catch (Exception e) when (faults.Count > 0)
            {
                // A screen that did not come often failed in a handler on the main thread: show why.
                throw new AggregateException(faults.Prepend(e));
            }
            finally
            {
                // Detached even when the walk fails, so later tests do not add to this list.
                Platform.UnhandledException -= onFault;
            }
            // Faults that did not stop the walk still fail the test.
            Assert.Empty(faults);
        }

        /// <summary>
        /// The view the user sees: the top overlay, else the view of the active area. Asserts its
        /// type, and creates the rows and templates it holds.
        /// </summary>
        private static async Task<T> Shown<T>(MainContentView main) where T : RSRScreenContentView
        {
            // Top is polled until it has the wanted type. A null from an empty holder simply fails
            // the is test.
            await Until(() => Top(main) is T);
            return await Ui(() =>
            {
                var view = (T)Top(main);
                // Materialize asserts row and child counts for this view, so a template that fails
                // to build fails here.
                Materialize(view);
                return view;
            });
        }

        private static RSRScreenContentView Top(MainContentView main)
        {
            var overlays = main.FindByName<Grid>("FullScreenHolder");
            // The overlay grid is chosen only when it is visible and has children. Otherwise the
            // last child of Holder, the active area, is the shown view.
            var holder = overlays.IsVisible && overlays.Children.Count > 0 ? overlays : main.FindByName<Grid>("Holder");
            return (RSRScreenContentView)holder.Children.LastOrDefault();
        }

        /// <summary>
        /// Every element under root, with the cells of each list created from its item template
        /// for every item, as a list does when it shows them.
        /// </summary>
        private static List<Element> Materialize(Element root)
        {
            var all = new List<Element>();
            // Cells and cell views are added to the walk explicitly, so the set stops any element
            // from being walked twice if it is also a logical child.
            var seen = new HashSet<Element>();
            void Walk(Element element)
            {
                if (!seen.Add(element))
                {
                    return;
                }
                all.Add(element);
                var children = ((IElementController)element).LogicalChildren.ToList();
                if (element is ListView list)
                {
                    // Reading TemplatedItems creates one cell per item from the template. A null
                    // ItemsSource counts as zero items, so it expects no cells.
                    var cells = list.TemplatedItems.Cast<Cell>().ToList();
                    Assert.Equal(list.ItemsSource?.Cast<object>().Count() ?? 0, cells.Count);
                    children.AddRange(cells);
                }
                // Applies only to layouts whose bindable items source is non-empty. Each item must
                // then have produced one child.
                if (element is Layout<View> layout && BindableLayout.GetItemsSource(layout)?.Cast<object>().Count() is int count && count > 0)
                {
                    Assert.Equal(count, layout.Children.Count);
                }
                if (element is ViewCell cell)
                {
                    Assert.NotNull(cell.View);
                    // The cell's view is added by hand so controls inside rows are walked, and can
                    // be found by Fire.
                    children.Add(cell.View);
                }
                foreach (var child in children)
                {
                    Walk(child);
                }
            }
            Walk(root);
            return all;
        }

        /// <summary>A tap on the control whose Tapped/Clicked runs the named handler.</summary>
        private static void Fire(Element root, string handler)
        {
            // Materializing first lets controls inside list rows be found. The first match in walk
            // order wins, and at most one control is fired.
            foreach (var view in Materialize(root).OfType<View>())
            {
                // Buttons are matched through their Clicked event; any view is matched through the
                // Tapped events of its tap gestures.
                if (view is Button button && Runs(button, typeof(Button), "Clicked", handler))
                {
                    ((IButtonController)button).SendClicked();
                    return;
                }
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                {
                    if (Runs(tap, typeof(TapGestureRecognizer), "Tapped", handler))
                    {
                        tap.SendTapped(view);
                        return;
                    }
                }
            }
            throw new InvalidOperationException("No control runs " + handler);
        }

        /// <summary>
        /// Reads the private field named after the event on the declaring type and checks its
        /// delegate's invocation list for a method with the handler's name. A missing field or a
        /// null delegate gives false, through ?. and == true. For example, "EditButton_Tapped"
        /// matches a TapGestureRecognizer whose Tapped event lists a method of that name.
        /// </summary>
        private static bool Runs(object source, Type declaring, string eventName, string handler) =>
            (declaring.GetField(eventName, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(source) as Delegate)
                ?.GetInvocationList().Any(d => d.Method.Name == handler) == true;
    }
}
