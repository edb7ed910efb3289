/*
 * Shows the jobs awaiting confirmation as a vertical stack of job cards built in code, with a
 * centred label in place of the stack when there are none. Tapping a card sends a
 * ShowJobDetailsCommand. Confirming a job sends the same command only if the view model's
 * ConfirmJob returns true.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.ViewModels.WorkRequests;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PendingConfirmationView : RSRContentView
    {
        /// <summary>
        /// Created in the constructor and set as BindingContext, so the stack's ItemsSource binding
        /// reads its PendingConfirmationJobs.
        /// </summary>
        private readonly ViewModels.Home.PendingConfirmationViewModel viewModel;
        private readonly ICommand itemTapCommand;

        /// <summary>
        /// Count() enumerates the job sequence again on each read.
        /// </summary>
        public int PendingConfirmationCount => viewModel.PendingConfirmationJobs.Count();

        public bool ShowPendingConfirmationCount => PendingConfirmationCount > 0;

        public PendingConfirmationView()
        {
            InitializeComponent();
            itemTapCommand = new Command<JobViewModel>((item) =>
            {
                SendCommand(this, new ShowJobDetailsCommand(item.Job));
            });

            // The tap command must already exist here because the view model receives it at
            // construction.
            BindingContext = viewModel = new ViewModels.Home.PendingConfirmationViewModel(RSRApp.Instance.Data, itemTapCommand);
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void InitializeComponent()
        {
            var emptyLabel = new Label
            {
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                Text = Resx.AppResources.AwaitingConfirmationEmpty,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };

            var jobsLayout = new StackLayout
            {
                Padding = new Thickness(4, 4, 4, 16),
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            jobsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "PendingConfirmationJobs");
            BindableLayout.SetItemTemplate(jobsLayout, new DataTemplate(LoadDataTemplate));
            BindableLayout.SetEmptyView(jobsLayout, new ContentView { Content = emptyLabel });

            Content = jobsLayout;
        }

        /// <summary>
        /// Each card gets a Confirm button wired to ConfirmButton_Tapped.
        /// </summary>
        private object LoadDataTemplate() => JobCardTemplate.Create(
            typeof(ViewModels.Home.PendingConfirmationViewModel),
            nameof(ViewModels.Home.PendingConfirmationViewModel.ViewJobCommand),
            Resx.AppResources.ConfirmCapitalized,
            ConfirmButton_Tapped);

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raising both count properties keeps their bindings current when the job list is
            // replaced.
            if (e.PropertyName == nameof(viewModel.PendingConfirmationJobs))
            {
                OnPropertyChanged(nameof(PendingConfirmationCount));
                OnPropertyChanged(nameof(ShowPendingConfirmationCount));
            }
        }

        public async Task LoadAwaitingJobs()
        {
            await viewModel?.LoadAwaitingJobs();
        }

        private async void ConfirmButton_Tapped(object sender, EventArgs e)
        {
            // Taps are ignored unless they come from an IconButton bound to a JobViewModel.
            if (!((sender as Controls.IconButton)?.BindingContext is JobViewModel jobViewModel)) return;
            if (await viewModel.ConfirmJob(jobViewModel))
            {
                SendCommand(this, new ShowJobDetailsCommand(jobViewModel.Job));
            }
        }
    }
}
