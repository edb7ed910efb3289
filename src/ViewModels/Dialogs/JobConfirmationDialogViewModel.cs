/*
 * A job confirmation view model: ConfirmCommand resolves with true, and cancel or a background tap
 * gives the default false. Date and Time are plain strings shown as given and raise no change
 * notification, so set them before binding.
 */
using RapidServiceRequest.Data;
using Xamarin.Forms;

namespace RapidServiceRequest.ViewModels.Dialogs
{
    public class JobConfirmationDialogViewModel : BaseDialogViewModel<bool>
    {
        public JobConfirmationDialogViewModel(AppData appData) : base(appData)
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
        public string Date { get; set; }
        public string Time { get; set; }
    }
}
