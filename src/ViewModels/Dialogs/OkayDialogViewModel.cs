/*
 * OkayCommand resolves with true, and closing without pressing it resolves with the default false,
 * so a caller can tell an acknowledgement from a dismissal.
 */
using RapidServiceRequest.Data;
using Xamarin.Forms;

namespace RapidServiceRequest.ViewModels.Dialogs
{
    public class OkayDialogViewModel : BaseDialogViewModel<bool>
    {
        public OkayDialogViewModel(AppData appData) : base(appData)
        {
            OkayCommand = new Command(() =>
            {
                SetDialogResult(true);
            });
        }

        protected override bool DefaultResult => false;
        public Command OkayCommand { get; set; }
        public string OkayButtonText { get; set; }
        public string Message { get; set; }
    }
}
