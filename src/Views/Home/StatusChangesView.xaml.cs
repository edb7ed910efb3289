/*
 * Shows a list of status changes held by a view model built over App.Data, and exposes a count and
 * a has-any flag for XAML bindings. The view listens to the view model and re-raises change
 * notifications for those derived properties when its collection is replaced. Remove and clear-all
 * events from the stack control hide items through the view model. The file also holds a converter
 * from job status to color, and a record of colors keyed by an int.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RapidServiceRequest.ViewModels.Home;
using RapidServiceRequest.Views.Controls;

namespace RapidServiceRequest.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatusChangesView : RSRContentView
    {
        private readonly StatusChangeViewModel viewModel;

        /// <summary>
        /// Count() is re-run on every read and nothing is cached, so bindings see a new value only
        /// after a PropertyChanged for this name.
        /// </summary>
        public int StatusChangeCount { get => viewModel.StatusChangeCollection.Count(); }
        public bool ShowStatusChangeCount { get => StatusChangeCount > 0; }

        public static readonly BindableProperty StatusStylesProperty = BindableProperty.Create(
            nameof(StatusStyles), typeof(List<StatusChangeStyle>), typeof(StatusChangesView), null, BindingMode.TwoWay);
        public List<StatusChangeStyle> StatusStyles { get => (List<StatusChangeStyle>)GetValue(StatusStylesProperty); set => SetValue(StatusStylesProperty, value); }

        public StatusChangesView()
        {
            InitializeComponent();

            // The same instance serves as binding context and as the field, so XAML bindings and
            // code-behind act on one view model.
            BindingContext = viewModel = new StatusChangeViewModel(App.Data);
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both derived properties come from the collection, so each needs its own notification
            // when that collection property changes.
            if (e.PropertyName == nameof(viewModel.StatusChangeCollection))
            {
                OnPropertyChanged(nameof(StatusChangeCount));
                OnPropertyChanged(nameof(ShowStatusChangeCount));
            }
        }

        public async Task LoadStatusChanges()
        {
            await viewModel?.LoadStatusChanges();

            // Raised after the await, so bindings read the count from the loaded collection.
            OnPropertyChanged(nameof(StatusChangeCount));
        }

        public void Reset()
        {
            StatusChangesStack.Reset();
        }

        private void StatusChange_OnItemRemove(StatusChangeView view)
        {
            // Hides the status change behind the removed item view.
            viewModel.HideStatusChange(view.StatusChange);
        }

        private async void StatusChangesStack_OnClearAll(object sender)
        {
            viewModel.HideAllStatusChanges();
        }
    }

    public class JobStatusToColorConverter : IValueConverter
    {
        private Dictionary<JobStatus, Color> StatusColorMap { get; set; }

        public JobStatusToColorConverter(Dictionary<JobStatus, Color> statusColorMap)
        {
            StatusColorMap = statusColorMap;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is JobStatus status)
            {
                // Lookup order is the exact status, then the JobStatus.Default entry, then null.
                // For example, a status missing from the map gets Default's color if the map has
                // one.
                if (StatusColorMap.Keys.Contains(status))
                {
                    return StatusColorMap[status];
                }
                else if (StatusColorMap.Keys.Contains(JobStatus.Default))
                {
                    return StatusColorMap[JobStatus.Default];
                }
            }

            // Non-JobStatus values also end up here.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();
    }

    public class StatusStyleDictionary : List<StatusChangeStyle> {}
    public class StatusChangeStyle
    {
        public int Key { get; set; }

        public Color BackgroundColor { get; set; }
        public Color BorderColor { get; set; }
        public Color TextColor { get; set; }

        public Color OvalBackgroundColor { get; set; }
        public Color OvalBorderColor { get; set; }
        public Color OvalTextColor { get; set; }
    }
}
