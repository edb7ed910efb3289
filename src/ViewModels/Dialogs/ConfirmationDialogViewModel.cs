/*
 * A confirmation view model: ConfirmCommand resolves the dialog with true, while cancel or a
 * background tap resolves it with the default false. The text properties raise no change
 * notification, so set them before the view binds.
 */
using RapidServiceRequest.Data;
using Xamarin.Forms;

namespace RapidServiceRequest.ViewModels.Dialogs
{
    public class ConfirmationDialogViewModel : BaseDialogViewModel<bool>
    {
        public ConfirmationDialogViewModel(AppData appData) : base(appData)
        {
            ConfirmCommand = new Command(() =>
            {
                SetDialogResult(true);
            });
        }

        protected override bool DefaultResult => false;
        public Command ConfirmCommand { get; set; }
        public string ConfirmButtonText { get; set; }
        public string CancelButtonText { get; set; }
        public string Message { get; set; }
    }
}
