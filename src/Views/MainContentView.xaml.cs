/*
 * Hosts the app's main screen: a tab menu, a header, a sub-container (Holder) for the current
 * screen and an overlay (FullScreenHolder) for full-screen screens stacked above it. Commands
 * reach ProcessCommand, which sends each type to a Show method; those go through ShowView for
 * screens tracked per context area by the view context manager, or through ShowFullScreenView for
 * overlay screens kept on a stack. Each screen is created once into its own field and reused.
 * Showing anything in the sub-container first hides every full-screen screen, and hiding the last
 * full-screen screen shows the top of the active context area again.
 */
namespace RapidServiceRequest.Views {
    using Common;
    using Controls;
    using Home;
    using Jobsites;
    using ViewModels;
    using AutoSuggest;
    using Support;
    using Profile;
    using ServiceClients;
    using Documnets;
    using Payments;
    using WorkRequests;
    using Equipment;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Models;
    using System;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainContentView : RSRScreenContentView, IShowOnFullScreen, IShowFromViewContextMananger, ITabsMenuProvider, IDisposable {

        /// <summary>
        /// Stack of screens on the full-screen overlay. The top one is visible and gets header back
        /// and action taps first. An empty stack means the overlay is hidden.
        /// </summary>
        readonly UIStack activeControlsOnFullScreen = new UIStack();
        /// <summary>
        /// Keeps the navigation elements (view, menu item, command) of each context area and tracks
        /// which area is active. Backward and caller navigation and the restore after the overlay
        /// closes all read from it.
        /// </summary>
        readonly UIViewContextManager viewContextManager = new UIViewContextManager();
        /// <summary>
        /// Last insets passed to UpdateSafeAreaPaddingForIos. They are applied again to each screen
        /// shown on iOS, because screens created later never got the original call.
        /// </summary>
        Thickness iosSafeAreaInsets;

        #region Views
        /// <summary>
        /// Each screen is cached here after ShowView or ShowFullScreenView creates it with new T().
        /// Later shows reuse the same instance, except jobListView, which ShowJobs clears to force
        /// a fresh list.
        /// </summary>
        RSRScreenContentView homeView;
        RSRScreenContentView profileView;
        RSRScreenContentView profileEditView;
        RSRScreenContentView changePasswordView;
        RSRScreenContentView jobsitesView;
        RSRScreenContentView jobsiteDetailView;
        RSRScreenContentView serviceClientsListView;
        RSRScreenContentView serviceClientDetailView;
        RSRScreenContentView jobListView;
        RSRScreenContentView equipmentView;
        RSRScreenContentView documentsView;
        RSRScreenContentView paymentsView;
        RSRScreenContentView supportView;
        RSRScreenContentView addEditJobsitePage;
        RSRScreenContentView webView;
        RSRScreenContentView autoSuggestView;
        RSRScreenContentView equipmentDetailView;
        RSRScreenContentView workRequestWizardView;
        RSRScreenContentView jobDetailsView;
        RSRScreenContentView completedJobDetailsView;
        #endregion

        /// <summary>
        /// The header and tabs menu are attached before ShowHome, so the first header and tab
        /// updates reach attached controls. The home screen is shown before the app-wide sync
        /// starts.
        /// </summary>
        public MainContentView() {
            InitializeComponent();

            Header.Attach(this);
            TabsMenu.Attach(this);

            ShowHome(this);
            RSRApp.Instance.StartSync();
            Menu.SizeChanged += MenuControls_SizeChanged;
            TabsMenu.SizeChanged += MenuControls_SizeChanged;
        }

        /// <summary>
        /// Keeps both bars at the taller of the two heights, so swapping Menu and TabsMenu doesn't
        /// shift the layout. Example: Menu 56 and TabsMenu 48 set both HeightRequest values to 56.
        /// </summary>
        void MenuControls_SizeChanged(object sender, EventArgs args) {
            var maxHeight = Math.Max(Menu.Height, TabsMenu.Height);
            Menu.HeightRequest = maxHeight;
            TabsMenu.HeightRequest = maxHeight;
        }

        #region Overrides
        /// <summary>
        /// The base class stores the flags, and they are copied to the header so the visible header
        /// follows them.
        /// </summary>
        public override void SetHeaderFlags(params UIHeaderFlags[] flags) {
            base.SetHeaderFlags(flags);
            Header.Flags = HeaderFlags;
        }

        public override void ReplaceHeaderFlag(UIHeaderFlags groupFlags, UIHeaderFlags newFlag) {
            base.ReplaceHeaderFlag(groupFlags, newFlag);
            Header.Flags = HeaderFlags;
        }

        /// <summary>
        /// Away from home, a back command is consumed and home is shown. On the home screen it
        /// stays unhandled, so whoever routed it can act on it.
        /// </summary>
        public override void BackCommandReceived(CommandRouteArg arg) {
            if (ActiveContentView != homeView) {
                arg.Handled = true;
                ShowHome(this);
            }
        }

        /// <summary>
        /// The topmost full-screen screen gets the tap first. The base routing runs only when that
        /// screen doesn't set Handled, or when the overlay is empty. A null arg is replaced with a
        /// fresh one, so Handled can be read afterwards.
        /// </summary>
        public override void RouteHeaderBackTapCommand(CommandRouteArg arg = null) {
            arg = arg ?? new CommandRouteArg();
            activeControlsOnFullScreen.TryPeek()?.RouteHeaderBackTapCommand(arg);
            if (arg.Handled) {
                return;
            }
            base.RouteHeaderBackTapCommand(arg);
        }

        /// <summary>
        /// Same order as the back tap: the full-screen screen first, then the base class if the tap
        /// is still unhandled.
        /// </summary>
        public override void RouteHeaderActionTapCommand(HeaderActionTapCommandArg arg) {
            activeControlsOnFullScreen.TryPeek()?.RouteHeaderActionTapCommand(arg);
            if (arg.Handled) {
                return;
            }
            base.RouteHeaderActionTapCommand(arg);
        }
        #endregion
        #region ITabsMenuProvider
        public UITab ActiveTab { get; private set; }


        public System.Collections.Generic.IReadOnlyList<UITab> TabsMenuItems { get; private set; }

        /// <summary>
        /// Swaps the main menu for the tabs menu and records the items and the active tab, so the
        /// tabs menu and this provider's state stay in step.
        /// </summary>
        public void DisplayTabsMenu(System.Collections.Generic.IReadOnlyList<UITab> menuItems, UITab active) {
            ActiveTab = active;
            TabsMenuItems = menuItems;
            Menu.IsVisible = false;
            TabsMenu.IsVisible = true;
            TabsMenu.DisplayedItems = menuItems;
            TabsMenu.Active = active;
        }

        public void ActivateTab(UITab active) {
            TabsMenu.Active = active;
        }

        /// <summary>
        /// A null arg throws. The active content view gets the tap first if it provides tabs
        /// itself, and this container only records the tapped tab when that view leaves it
        /// unhandled.
        /// </summary>
        public virtual void RouteTabsMenuTapCommand(TabMenuTapCommandArg arg) {
            arg = arg ?? throw new Exception("Invalid action mode");
            (ActiveContentView as ITabsMenuProvider)?.RouteTabsMenuTapCommand(arg);
            if (arg.Handled == false) {
                this.TabsMenuTapCommandReceived(arg);
            }
        }

        public virtual void TabsMenuTapCommandReceived(TabMenuTapCommandArg arg) {
            ActiveTab = arg.TappedTab;
        }
        public void HideTabsMenu() {
            TabsMenu.IsVisible = false;
            Menu.IsVisible = true;
        }
        #endregion

        #region IShowFromViewContextMananger
        /// <summary>
        /// Both navigation helpers ask the manager for an element in the active area and return
        /// false when there is none, so callers can fall back to other handling.
        /// </summary>
        public bool ShowBackwardsFromActiveContext(object sender) {
            var viewContext = viewContextManager.GetBackwardsElementForActiveContextArea();
            return ShowContextElement(sender, viewContext);
        }

        public bool ShowCallerContextFromActiveContext(object sender) {
            var viewContext = viewContextManager.GetCallerPeekElementForActiveContextArea();
            return ShowContextElement(sender, viewContext);
        }

        /// <summary>
        /// Shows the element's view with its stored menu item and command, and reapplies the iOS
        /// safe-area insets on iOS. Returns false without changing anything when the element is
        /// null.
        /// </summary>
        bool ShowContextElement(object sender, UIViewContextElement viewContext) {
            if (viewContext != null) {
                this.ShowOnSubContainer(sender, viewContext.View, viewContext.MenuItem, viewContext.Command);
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) {
                    viewContext.View.UpdateSafeAreaPaddingForIos(iosSafeAreaInsets);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Switches to an existing context area and reshows its top element, keeping that area's
        /// navigation history. A non-null command replaces the element's stored one, so the screen
        /// gets the new request. Returns false when the manager can't change to that area, and
        /// ShowView then initializes the area instead.
        /// </summary>
        protected bool TryChangeContextAndShowTop(UIViewContextArea contextArea, object sender, UICommand command) {
            if (viewContextManager.ChangeContextArea(contextArea, out var viewContext)) {
                if (command != null) {
                    viewContext.Command = command;
                }
                ShowContextElement(sender, viewContext);
                return true;
            }
            return false;

        }

        /// <summary>
        /// Copies the header settings of the active area's top screen back to the header.
        /// HideAllOnFullScreen uses it after clearing the overlay, whose screens had overwritten
        /// the header.
        /// </summary>
        void RestoreHeaderStateForActiveContext() {
            var viewContext = viewContextManager.TryPeekFromActiveContextArea();
            Header.Flags = viewContext.View.HeaderFlags;
            Header.Title = viewContext.View.HeaderLabel;
            Header.Icon = viewContext.View.HeaderIcon;
            Header.IconType = viewContext.View.HeaderIconType;
        }
        #endregion

        #region Commands

        /// <summary>
        /// If the topmost full-screen screen is bound to an edit view model, that model is asked on
        /// the main thread to confirm leaving, and home is shown only if it agrees. Without such a
        /// screen, home is shown at once. SwitchOrInitialize keeps an existing Home area stack.
        /// </summary>
        void ShowHome(object sender, UICommand command = null) {
            var vm = (((RSRScreenContentView)activeControlsOnFullScreen.TryPeek())?.BindingContext) as BaseEditViewModel;
            if (vm != null) {
                Device.BeginInvokeOnMainThread(async () => {
                    if ((await vm.ConfirmBackCommand())) {
                        this.ShowView<Home.HomeView>(UIViewContextShowType.SwitchOrInitialize, UIViewContextArea.Home
                        , ref homeView, MenuItemType.Home, sender, command);
                    }
                });
            } else {
                this.ShowView<Home.HomeView>(UIViewContextShowType.SwitchOrInitialize, UIViewContextArea.Home
                    , ref homeView, MenuItemType.Home, sender, command);
            }
        }

        /// <summary>
        /// Initialize resets the Profile area with this screen, dropping Documents, Payments or
        /// Support screens pushed onto it earlier.
        /// </summary>
        void ShowProfile(object sender, UICommand command = null) {
            this.ShowView<Profile.ProfileView>(UIViewContextShowType.Initialize, UIViewContextArea.Profile
                    , ref profileView, MenuItemType.Empty, sender, command);
        }

        /// <summary>
        /// Full-screen edit screens use keepPrevious false, so the screen below is removed from the
        /// overlay and popped from the stack instead of being kept under the new one.
        /// </summary>
        void ShowProfileEdit(object sender, UICommand command = null) {
            this.ShowFullScreenView<ProfileEditView>(ref profileEditView, sender, command, keepPrevious: false);
        }

        void ShowChangePassword(object sender, UICommand command = null) {
            this.ShowFullScreenView<ChangePasswordView>(ref changePasswordView, sender, command, keepPrevious: false);
        }

        void ShowJobsites(object sender, UICommand command = null) {
            this.ShowView<JobsitesView>(UIViewContextShowType.SwitchOrInitialize, UIViewContextArea.Jobsites
                    , ref jobsitesView, MenuItemType.Jobsites, sender, command);
        }

        /// <summary>
        /// RepeekOrPush lets the manager reuse the detail view's existing entry in the area or push
        /// a new one, so repeated detail requests don't have to grow the stack.
        /// </summary>
        void ShowJobsiteDetail(object sender, UICommand command = null) {
            this.ShowView<JobsiteDetailView>(UIViewContextShowType.RepeekOrPush, UIViewContextArea.Jobsites
                , ref jobsiteDetailView, MenuItemType.Jobsites, sender, command);
        }

        void ShowAddEditJobsite(object sender, UICommand command = null) {
            this.ShowFullScreenView<AddEditJobsiteView>(ref addEditJobsitePage, sender, command, keepPrevious: false);
        }

        void ShowServiceClientsList(object sender, UICommand command = null) {
            this.ShowView<ScListView>(UIViewContextShowType.SwitchOrInitialize, UIViewContextArea.ServiceClients
                , ref serviceClientsListView, MenuItemType.ServiceClients, sender, command);
        }

        void ShowServiceClientDetail(object sender, UICommand command = null) {
            this.ShowView<ScDetailView>(UIViewContextShowType.Push, UIViewContextArea.ServiceClients
                 , ref serviceClientDetailView, MenuItemType.ServiceClients, sender, command);
        }

        /// <summary>
        /// Documents, Payments and Support push onto whatever area is active (the Profile area is
        /// passed but not used by a push), and leave no main menu tab selected.
        /// </summary>
        void ShowDocuments(object sender, UICommand command = null) {
            this.ShowView<DocumentsView>(UIViewContextShowType.Push, UIViewContextArea.Profile
                    , ref documentsView, MenuItemType.Empty, sender, command);
        }

        void ShowPayments(object sender, UICommand command = null) {
            this.ShowView<PaymentsView>(UIViewContextShowType.Push, UIViewContextArea.Profile
                    , ref paymentsView, MenuItemType.Empty, sender, command);
        }

        void ShowSupport(object sender, UICommand command = null) {
            this.ShowView<SupportView>(UIViewContextShowType.Push, UIViewContextArea.Profile
                    , ref supportView, MenuItemType.Empty, sender, command);
        }

        /// <summary>
        /// A ShowJobListCommand discards the cached list and reinitializes the Requests area, so
        /// the list is rebuilt for that command. Other commands, such as a menu tap, switch back to
        /// the existing Requests stack if there is one.
        /// </summary>
        void ShowJobs(object sender, UICommand command = null) {
            UIViewContextShowType showType;
            if (command is ShowJobListCommand) {
                this.jobListView = null;
                showType = UIViewContextShowType.Initialize;
            } else {
                showType = UIViewContextShowType.SwitchOrInitialize;
            }
            this.ShowView<JobListView>(showType, UIViewContextArea.Requests
                    , ref jobListView, MenuItemType.Requests, sender, command);
        }

        void ShowEquipment(object sender, UICommand command = null) {
            this.ShowView<Equipment.EquipmentView>(UIViewContextShowType.SwitchOrInitialize, UIViewContextArea.Equipment
                    , ref equipmentView, MenuItemType.Equipment, sender, command);
        }

        void ShowWebView(object sender, UICommand command = null) {
            this.ShowView<WebView>(UIViewContextShowType.Push, UIViewContextArea.Equipment
                    , ref webView, MenuItemType.Equipment, sender, command);
        }

        /// <summary>
        /// keepPrevious true leaves the screen below in the overlay and on the stack, so closing
        /// the auto-suggest screen returns to it with its state.
        /// </summary>
        void ShowAutoSuggestView(object sender, UICommand command = null) {
            this.ShowFullScreenView<AutoSuggestView>(ref autoSuggestView, sender, command, keepPrevious: true);
        }

        void ShowEquipmentDetail(object sender, UICommand command = null) {
            this.ShowView<Equipment.EquipmentDetailView>(UIViewContextShowType.Push, UIViewContextArea.Equipment
                , ref equipmentDetailView, MenuItemType.Equipment, sender, command);
        }

        /// <summary>
        /// Uses the default keepPrevious false, so the wizard replaces any screen already on the
        /// overlay.
        /// </summary>
        void ShowWorkRequestWizard(object sender, UICommand command = null) {
            this.ShowFullScreenView<WorkRequestWizardView>(ref workRequestWizardView, sender, command);
        }

        void ShowJobDetails(object sender, UICommand command = null) {
            this.ShowView<JobDetailsView>(UIViewContextShowType.RepeekOrPush, UIViewContextArea.Requests
                , ref jobDetailsView, MenuItemType.Requests, sender, command);
        }

        void ShowCompletedJobDetails(object sender, UICommand command = null) {
            this.ShowView<CompletedJobDetailsView>(UIViewContextShowType.RepeekOrPush, UIViewContextArea.Requests
                , ref completedJobDetailsView, MenuItemType.Requests, sender, command);
        }
        #endregion
        #region Push Notification Processors

        /// <summary>
        /// Each notification action opens home with a command naming which list home should show.
        /// Any other action is ignored.
        /// </summary>
        public void ProcessNotification(RapidServiceRequestAction action) {
            switch (action) {
                case RapidServiceRequestAction.StatusChangeNotificationClickAction:
                    ShowHome(this, new ShowHomeViewCommand(ShowHomeViewCommand.OnShowAction.ShowStatusChanges)); break;
                case RapidServiceRequestAction.JobsiteVerificationClickAction:
                    ShowHome(this, new ShowHomeViewCommand(ShowHomeViewCommand.OnShowAction.ShowJobsiteVerificationRequests)); break;
                case RapidServiceRequestAction.JobConfirmationClickAction:
                    ShowHome(this, new ShowHomeViewCommand(ShowHomeViewCommand.OnShowAction.ShowJobConfirmationRequests)); break;
            }
        }
        #endregion

        #region Screen routing
        /// <summary>
        /// Maps each show command to its screen. Command types not listed here go to the base
        /// class.
        /// </summary>
        public override void ProcessCommand(object sender, UICommand command) {

            switch (command.Type) {
                case UICommandType.ShowHome: {
                        ShowHome(sender, command);
                        break;
                    }
                case UICommandType.ShowRequests: {
                        ShowJobs(sender, command);
                        break;
                    }
                case UICommandType.ShowEquipment: {
                        ShowEquipment(sender, command);
                        break;
                    }
                case UICommandType.ShowJobsites: {
                        ShowJobsites(sender, command);
                        break;
                    }
                case UICommandType.ShowJobsiteDetail: {
                        ShowJobsiteDetail(sender, command);
                        break;
                    }
                case UICommandType.ShowAddEditJobsite: {
                        ShowAddEditJobsite(sender, command);
                        break;
                    }
                case UICommandType.ShowProfile: {
                        ShowProfile(sender, command);
                        break;
                    }
                case UICommandType.ShowProfileEdit: {
                        ShowProfileEdit(sender, command);
                        break;
                    }
                case UICommandType.ShowChangePassword: {
                        ShowChangePassword(sender, command);
                        break;
                    }
                case UICommandType.ShowServiceClientsList: {
                        ShowServiceClientsList(sender, command);
                        break;
                    }
                case UICommandType.ShowServiceClientDetail: {
                        ShowServiceClientDetail(sender, command);
                        break;
                    }
                case UICommandType.ShowDocuments: {
                        ShowDocuments(sender, command);
                        break;
                    }

                case UICommandType.ShowPayments: {
                        ShowPayments(sender, command);
                        break;
                    }
                case UICommandType.ShowSupport: {
                        ShowSupport(sender, command);
                        break;
                    }

                case UICommandType.ShowWebView: {
                        ShowWebView(sender, command);
                        break;
                    }
                case UICommandType.ShowAutoSuggest: {
                        ShowAutoSuggestView(sender, command);
                        break;
                    }
                case UICommandType.ShowEquipmentDetail: {
                        ShowEquipmentDetail(sender, command);
                        break;
                    }
                case UICommandType.ShowWorkRequestWizard: {
                        ShowWorkRequestWizard(sender, command);
                        break;
                    }
                case UICommandType.ShowJobDetails: {
                        ShowJobDetails(sender, command);
                        break;
                    }
                case UICommandType.ShowCompletedJobDetails: {
                        ShowCompletedJobDetails(sender, command);
                        break;
                    }
                default: {
                        base.ProcessCommand(sender, command);
                        break;
                    }
            }
        }
        #endregion

        #region Screens controlling

        /// <summary>
        /// Gets the cached view or creates it (logging and rethrowing creation errors), then
        /// records it with the manager according to showType before showing it. Initialize always
        /// resets the area to this view. SwitchOrInitialize first tries to reshow the area's
        /// existing top and returns early if that works. Push and both Repeek types add to the
        /// active area. Tabbed screens have their active tab reset before they are shown, so the
        /// tabs menu shows their default tab.
        /// </summary>
        void ShowView<T>(UIViewContextShowType showType, UIViewContextArea contextArea, ref RSRScreenContentView switchToView
            , MenuItemType activateMenuItem, object sender, UICommand command) where T : RSRScreenContentView, new() {
            try {
                switchToView = switchToView ?? new T();
            } catch (Exception x) {
                System.Console.WriteLine(x?.Message);
                throw x;
            }
            var viewContext = new UIViewContextElement(switchToView, activateMenuItem, command);
            if (showType == UIViewContextShowType.Initialize
                || showType == UIViewContextShowType.SwitchOrInitialize) {

                if (showType == UIViewContextShowType.SwitchOrInitialize) {
                    if (this.TryChangeContextAndShowTop(contextArea, sender, command)) {
                        return;
                    }
                }
                viewContextManager.InitializeContextArea(contextArea, viewContext);
            } else if (showType == UIViewContextShowType.Push) {
                viewContextManager.PushToActiveContextArea(viewContext);
            } else if (showType == UIViewContextShowType.RepeekOrPush) {
                viewContextManager.RepeekOrPushToActiveContextArea(viewContext);
            } else if (showType == UIViewContextShowType.RepeekOrPushWithPop) {
                viewContextManager.RepeekOrPushWithPopToActiveContextArea(viewContext);
            }
            (switchToView as RSRTabbedScreenContentView)?.ResetActiveTabsMenuItem();
            this.ShowOnSubContainer(sender, switchToView
                , activateMenuItem, command);
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) {
                switchToView.UpdateSafeAreaPaddingForIos(iosSafeAreaInsets);
            }
        }

        /// <summary>
        /// Creates the cached view on first use and puts it on the overlay. No context area is
        /// involved, so these screens don't enter back history and are closed with HideOnFullScreen
        /// or HideAllOnFullScreen.
        /// </summary>
        void ShowFullScreenView<T>(ref RSRScreenContentView switchToView
    , object sender = null, UICommand command = null, bool keepPrevious = false) where T : RSRScreenContentView, new() {
            if (switchToView == null) {
                switchToView = new T();
            }
            this.ShowOnFullScreen(sender, switchToView, command, keepPrevious);
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) {
                switchToView.UpdateSafeAreaPaddingForIos(iosSafeAreaInsets);
            }
        }

        /// <summary>
        /// Order matters: the menu tab is set, the overlay is cleared, the view is swapped into
        /// Holder and PreShown runs. Then the header and tabs menu are set from the new view, and
        /// OnShown runs last, so the view sees its chrome already in place.
        /// </summary>
        public void ShowOnSubContainer(object sender, RSRScreenContentView switchToView, MenuItemType activateMenuItem, UICommand command) {
            Menu.SetActiveTab(activateMenuItem);
            HideAllOnFullScreen();
            ActiveContentView = ShowContentView(ActiveContentView, Holder
                , switchToView);
            ActiveContentView.PreShown(sender, command);
            Header.Title = ActiveContentView.HeaderLabel;
            Header.Icon = ActiveContentView.HeaderIcon;
            Header.IconType = ActiveContentView.HeaderIconType;
            this.SetHeaderFlags(ActiveContentView.HeaderFlags);
            if (ActiveContentView is RSRTabbedScreenContentView switchToTabbedView && switchToTabbedView.TabsMenuItems != null) {
                DisplayTabsMenu(switchToTabbedView.TabsMenuItems, switchToTabbedView.ActiveTab);
            } else {
                HideTabsMenu();
            }
            ActiveContentView.OnShown(sender, command);
        }

        /// <summary>
        /// The overlay is made visible and the new screen is added to FullScreenHolder. Without
        /// keepPrevious, the previous top is popped from the stack after being removed from the
        /// grid. The new screen is then pushed, so it becomes the top and takes over the header.
        /// </summary>
        public void ShowOnFullScreen(object sender, RSRScreenContentView switchToView, UICommand command, bool keepPrevious = false) {
            FullScreenHolder.IsVisible = true;
            var activeControl = activeControlsOnFullScreen.TryPeek();
            activeControl = ShowContentView(activeControl, FullScreenHolder, switchToView, keepPrevious);
            activeControl?.PreShown(sender, command);
            if (keepPrevious == false && activeControl != null) {
                activeControlsOnFullScreen.TryPop();
            }
            if (switchToView != null) {
                activeControlsOnFullScreen.Push(switchToView);
            }
            Header.Title = switchToView.HeaderLabel;
            Header.Icon = switchToView.HeaderIcon;
            Header.IconType = switchToView.HeaderIconType;
            this.SetHeaderFlags(switchToView.HeaderFlags);
            activeControl?.OnShown(sender, command);
        }

        /// <summary>
        /// Removes the control from the overlay and the stack if present. If the stack is then
        /// empty, the overlay hides and the active area's top screen is shown again, given
        /// sendToPreviousCommand or else its own stored command. Otherwise the next full-screen
        /// screen is reshown with that command.
        /// </summary>
        public void HideOnFullScreen(object sender, RSRScreenContentView control, UICommand sendToPreviousCommand = null) {
            if (activeControlsOnFullScreen.Contains(control)) {
                ShowContentView(control, FullScreenHolder, null);
                activeControlsOnFullScreen.Remove(control);
            }
            if (activeControlsOnFullScreen.Count == 0) {
                FullScreenHolder.IsVisible = false;
                var newControl = viewContextManager.TryPeekFromActiveContextArea();
                if (newControl != null) {
                    ShowOnSubContainer(sender, newControl.View, newControl.MenuItem, sendToPreviousCommand ?? newControl.Command);
                }

            } else {
                var newControl = activeControlsOnFullScreen.TryPeek();
                ShowOnFullScreen(sender, newControl, sendToPreviousCommand);
            }
        }

        /// <summary>
        /// Pops every full-screen screen and removes each from FullScreenHolder, calling OnHide,
        /// then restores the header from the active context area. With an empty stack it only hides
        /// the overlay and leaves the header untouched.
        /// </summary>
        public void HideAllOnFullScreen(object sender = null) {
            FullScreenHolder.IsVisible = false;
            if (activeControlsOnFullScreen.Count == 0) {
                return;
            }
            RSRScreenContentView activeControl;
            while ((activeControl = activeControlsOnFullScreen.TryPop()) != null) {
                ShowContentView(activeControl, FullScreenHolder, null);
            }
            if (activeControlsOnFullScreen.Count == 0) {
                FullScreenHolder.IsVisible = false;
                this.RestoreHeaderStateForActiveContext();
            }
        }

        /// <summary>
        /// Returns the view that is now current in the container. Asking for the view already shown
        /// does nothing. A null contentView only hides the current one and returns null, which the
        /// hide methods use. With keepPrevious, the old view stays in the grid under the new one.
        /// </summary>
        protected RSRScreenContentView ShowContentView(RSRScreenContentView activeControl, Grid container, RSRScreenContentView contentView, bool keepPrevious = false) {
            if (contentView == activeControl) return activeControl;
            if (keepPrevious == false && ActiveContentView != null) {
                HideContentView(container, activeControl);
            }
            if (contentView != null) {
                container.Children.Add(contentView);
            }

            return contentView;
        }

        /// <summary>
        /// OnHide runs whenever the control is non-null, even if the container no longer holds it.
        /// It is removed from the grid only when present.
        /// </summary>
        void HideContentView(Grid container, RSRScreenContentView controlToHide) {
            if (controlToHide == null)
                return;
            controlToHide.OnHide();
            if (container.Children.Contains(controlToHide))
                container.Children.Remove(controlToHide);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Only the left and right insets go to Holder, and its own top and bottom padding are
        /// kept. The insets are stored so screens shown later get them too.
        /// </summary>
        public override void UpdateSafeAreaPaddingForIos(Thickness safeAreaInsets) {
            base.UpdateSafeAreaPaddingForIos(safeAreaInsets);
            iosSafeAreaInsets = safeAreaInsets;
            this.Holder.Padding = new Thickness(safeAreaInsets.Left, this.Holder.Padding.Top, safeAreaInsets.Right, this.Holder.Padding.Bottom);
        }

        /// <summary>
        /// Disposes the screens still on the overlay, empties the stack and unsubscribes the size
        /// handlers set in the constructor, so the menus no longer call back into this view.
        /// </summary>
        public override void Dispose() {
            activeControlsOnFullScreen?.ForEach(p => p?.Dispose());
            activeControlsOnFullScreen?.Clear();
            Menu.SizeChanged -= MenuControls_SizeChanged;
            TabsMenu.SizeChanged -= MenuControls_SizeChanged;
        }

        #endregion
    }
}
