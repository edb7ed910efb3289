/*
 * A three-way dialog: YesCommand and NoCommand resolve with Yes or No, and cancel or a background
 * tap resolves with Cancel. Whichever happens first wins.
 */
using RapidServiceRequest.Data;
using Xamarin.Forms;

namespace RapidServiceRequest.ViewModels.Dialogs
{
    public class YesNoCancelDialogViewModel : BaseDialogViewModel<YesNoCancelDialogViewModel.YesNoCancel>
    {
        public YesNoCancelDialogViewModel(AppData appData) : base(appData)
        {
            YesCommand = new Command(() =>
            {
                SetDialogResult(YesNoCancel.Yes);
            });

            NoCommand = new Command(() =>
            {
                SetDialogResult(YesNoCancel.No);
            });
        }

        protected override YesNoCancel DefaultResult => YesNoCancel.Cancel;
        public Command YesCommand { get; set; }
        public Command NoCommand { get; set; }
        public string Message { get; set; }

        public enum YesNoCancel
        {
            /// <summary>
            /// Cancel is listed first, so its value is 0 and it equals default(YesNoCancel),
            /// matching DefaultResult.
            /// </summary>
            Cancel,
            Yes,
            No
        }
    }
}
