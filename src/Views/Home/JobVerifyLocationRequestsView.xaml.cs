/*
 * Shows the jobs whose location awaits verification as a vertical list of job cards, with a label
 * shown when the list is empty. The layout is built in code and bound to the view model's
 * VerifyLocationJobs collection. Tapping a card sends a ShowJobDetailsCommand to the parent.
 * Tapping a card's verify button asks the view model to verify the job and, on success, marks the
 * job verified and opens its details. VerifyCount and IsShowVerifyJobLocationRequests are
 * re-announced after each load and whenever the view model reports a new VerifyLocationJobs value.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using RapidServiceRequest.Common;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.ViewModels.Home;
using RapidServiceRequest.ViewModels.WorkRequests;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Home
{
    [XamlFilePath("Views\\Home\\JobVerifyLocationRequestsView.xaml")]
    public partial class JobVerifyLocationRequestsView : RSRContentView
    {
        #region Fields

        private readonly JobVerifyLocationRequestsViewModel viewModel;
        private readonly ICommand itemTapCommand;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="JobVerifyLocationRequestsView" /> class.
        /// </summary>
        public JobVerifyLocationRequestsView()
        {
            InitializeComponent();

            // Built before the view model because its constructor receives this command; item must
            // not be null, since item.Job is read directly.
            itemTapCommand = new Command<JobViewModel>
            (
                (item) =>
                {
                    // invoke parent command
                    SendCommand(this, new ShowJobDetailsCommand(item.Job));
                });

            // create viewModel
            BindingContext = viewModel = new JobVerifyLocationRequestsViewModel(RSRApp.Instance.Data, itemTapCommand);
            // Keeps the two derived properties current when the view model replaces its job
            // collection.
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets verify count.
        /// </summary>
        /// <value>The verify count.</value>
        public int VerifyCount => viewModel.VerifyLocationJobs.Count;

        /// <summary>
        /// Gets a value indicating whether this instance is show verify job location requests.
        /// </summary>
        /// <value><c>true</c> if this instance is show verify job location requests; otherwise, <c>false</c>.</value>
        public bool IsShowVerifyJobLocationRequests => VerifyCount > 0;

        #endregion

        #region Functions

        /// <summary>
        /// Loads the verify location jobs.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task LoadVerifyLocationJobs()
        {
            // delegate to my viewmodel
            await viewModel?.LoadVerifyLocationJobs();

            // Raised only after the await, so bindings read the count of the freshly loaded
            // collection.
            OnPropertyChanged(nameof(VerifyCount));
            OnPropertyChanged(nameof(IsShowVerifyJobLocationRequests));
        }

        private void InitializeComponent()
        {
            var emptyLabel = new Label
            {
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                Text = AppResources.NoVerifyRequestsMessage,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };

            var itemsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            itemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "VerifyLocationJobs");
            BindableLayout.SetEmptyView(itemsLayout, emptyLabel);

            var templateLoader = new VerifyLocationCardTemplate();
            var itemTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
            templateLoader.parentValues = new object[] { itemTemplate, itemsLayout, this };
            templateLoader.root = this;
            BindableLayout.SetItemTemplate(itemsLayout, itemTemplate);

            Content = itemsLayout;
        }

        #endregion

        #region Event handlers

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change reported for VerifyLocationJobs itself triggers this; items added to
            // the same collection do not reach here.
            if (e.PropertyName == nameof(viewModel.VerifyLocationJobs))
            {
                // notify 
                OnPropertyChanged(nameof(VerifyCount));
                OnPropertyChanged(nameof(IsShowVerifyJobLocationRequests));
            }
        }

        private async void VerifyButton_Tapped(object sender, System.EventArgs e)
        {
            // The tap gesture's Parameter must hold the card's JobViewModel, or these casts throw.
            var item = (JobViewModel)((TappedEventArgs)e).Parameter;
            if (await viewModel.TryVerifyJobLocation(item))
            {
                var job = item.Job;
                // The job is updated locally only when TryVerifyJobLocation reports success; on
                // failure nothing changes and no details are shown.
                job.VerifyStatus = (int)VerifyStatus.Verified;
                job.IsVerifyRequested = false;
                SendCommand(this, new ShowJobDetailsCommand(job));
            }
        }

        #endregion

        private sealed partial class VerifyLocationCardTemplate
        {
            internal object[] parentValues;
            internal JobVerifyLocationRequestsView root;

            /// <summary>
            /// Every card passes the view model type and command name for tap binding, the verify
            /// caption and root's handler; root is set before the template is assigned to the
            /// layout.
            /// </summary>
            internal object LoadDataTemplate() => JobCardTemplate.Create(
                typeof(JobVerifyLocationRequestsViewModel),
                nameof(JobVerifyLocationRequestsViewModel.ItemTapCommand),
                AppResources.VerifyLocationCapitalized,
                root.VerifyButton_Tapped);
        }
    }
}
