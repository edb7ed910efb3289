/*
 * Shows one jobsite's details as a screen with two tabs: info and requests. The constructor builds
 * the view model from the app's data. OnShown takes the jobsite from a ShowJobsiteDetailUICommand
 * and picks which tab to display. Tab taps and the edit, clone and new-request buttons then pass
 * that same jobsite on in the commands they send.
 */
using System;
using System.Collections.Generic;
using RapidServiceRequest.Common;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.ViewModels.Jobsites;
using RapidServiceRequest.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Jobsites
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobsiteDetailView : RSRTabbedScreenContentView
    {
        /// <summary>
        /// Tab ids passed to UITab in CreateTabs and to DisplayTab to choose a tab.
        /// </summary>
        private static readonly int TabGeneral = 1, TabRequests = 2;
        private readonly JobsiteDetailViewModel viewModel;
        public override string HeaderIcon => "landscape";

        public override string HeaderLabel => AppResources.Sites;

        protected override Layout<View> TabContainer { get { return TabContainerLayout; } }

        public JobsiteDetailView()
        {
            InitializeComponent();
            BindingContext = viewModel = new JobsiteDetailViewModel(RSRApp.Instance.Data);
        }

        public override void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);
            SetHeaderFlags(UIHeaderFlags.BackPrevious, UIHeaderFlags.ActionProfile);
            // Any other command still sets the header flags, but leaves the jobsite and tab
            // unchanged.
            if (!(arg is ShowJobsiteDetailUICommand cmd)) return;

            // A different jobsite resets the screen to the general tab, while the same jobsite
            // reshows the active tab. A null ActiveTab also falls back to general.
            var showNewTab = viewModel.Jobsite != cmd.Jobsite;
            viewModel.Jobsite = cmd.Jobsite;
            if (showNewTab || ActiveTab == null)
                DisplayTab(TabGeneral, new ShowTabCommand(viewModel.Jobsite));
            else DisplayTab(ActiveTab.ItemId, new ShowTabCommand(viewModel.Jobsite));
        }

        protected override List<UITabControlHolder> CreateTabs()
        {
            var general = new UITabControlHolder(new UITab(TabGeneral, "\uF05A", IconFontType.AwesomeSolid, AppResources.Info), new JobsiteInfoTabView());
            var newRequests = new UITabControlHolder(new UITab(TabRequests, "\uF02D", IconFontType.AwesomeSolid, AppResources.Requests), new JobsiteRequestsTabView());

            return new List<UITabControlHolder> { general, newRequests };
        }

        public override void TabsMenuTapCommandReceived(TabMenuTapCommandArg arg)
        {
            base.TabsMenuTapCommandReceived(arg);
            // The tap is marked handled before the chosen tab is displayed with the current
            // jobsite.
            arg.Handled = true;
            DisplayTab(arg.TappedTab.ItemId, new ShowTabCommand(viewModel.Jobsite));
        }

        public override void BackCommandReceived(CommandRouteArg arg)
        {
            // The back command counts as handled only when NavigateBackwards reports success.
            arg.Handled = NavigateBackwards(this);
        }

        public void EditButton_Tapped(object sender, EventArgs args)
        {
            SendCommand(this, new ShowAddEditJobsiteUICommand(UICommandType.ShowAddEditJobsite, viewModel.Jobsite.Clone()));
        }

        public void CloneButton_Tapped(object sender, EventArgs args)
        {
            var jsClone = new Jobsite();
            // The Copy call fills a newly created Jobsite, whereas Edit sends the result of
            // Clone(). Both open the same add/edit screen.
            viewModel.Jobsite.Copy(jsClone);
            SendCommand(this, new ShowAddEditJobsiteUICommand(UICommandType.ShowAddEditJobsite, jsClone));
        }

        public void NewRequestButton_Tapped(object sender, EventArgs args)
        {
            SendCommand(this, new ShowWorkRequestWizard(viewModel.Jobsite));
        }

    }
}
