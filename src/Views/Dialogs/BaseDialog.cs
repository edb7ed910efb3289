/*
 * Base popup page that uses a dialog view model as its binding context, routes background taps and
 * back presses to it, and offers a bindable view slot for content.
 */
using Xamarin.Forms;
using RapidServiceRequest.ViewModels.Dialogs;

namespace RapidServiceRequest.Views.Dialogs
{
    public abstract partial class BaseDialog : Rg.Plugins.Popup.Pages.PopupPage
    {
        private readonly IBaseDialogViewModel viewModel;

        public BaseDialog(IBaseDialogViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            BindingContext = viewModel;
            BackgroundClicked += viewModel.OnBackgroundTapped;
        }

        /// <summary>
        /// One-way bindable property, default null, so markup can bind or set the dialog's inner
        /// view.
        /// </summary>
        public static readonly BindableProperty ContentPlaceholderProperty =
            BindableProperty.Create(nameof(ContentPlaceholder), typeof(View), typeof(BaseDialog), null, BindingMode.OneWay);
        public View ContentPlaceholder
        {
            get => (View)GetValue(ContentPlaceholderProperty);
            set => SetValue(ContentPlaceholderProperty, value);
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.ClosePopup();
            // Returning true marks the back press as handled, leaving the close to ClosePopup.
            return true;
        }
    }
}
