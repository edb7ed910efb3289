/*
 * Gives each popup dialog view model a single awaitable result. Callers await GetDialogResult, and
 * subclass buttons call SetDialogResult. Cancelling or tapping the background resolves the result
 * with the subclass's DefaultResult. The TaskCompletionSource is created once per instance and
 * never reset, so one instance serves one showing of a dialog.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Services;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.ViewModels.Dialogs;
using Xamarin.Forms;

namespace RapidServiceRequest.ViewModels.Dialogs
{
    /// <summary>
    /// Each instance completes once. The first result wins, and any later result, from a button,
    /// cancel or background tap, is ignored.
    /// </summary>
    public abstract class BaseDialogViewModel<TResult> : BaseViewModel, IBaseDialogViewModel
    {
        private TaskCompletionSource<TResult> taskCompletionSource;

        public BaseDialogViewModel(AppData appData) : base(appData)
        {
            taskCompletionSource = new TaskCompletionSource<TResult>();
            CancelCommand = new Command(() =>
            {
                // DefaultResult is read when the command runs, not in the constructor, so the
                // subclass override is already in place.
                taskCompletionSource.TrySetResult(DefaultResult);
            });
        }

        public Command CancelCommand { get; private set; }

        protected abstract TResult DefaultResult { get; }

        public virtual void OnBackgroundTapped(object sender, EventArgs e)
        {
            ClosePopup();
        }

        public void ClosePopup()
        {
            CancelCommand.Execute(null);
        }

        public Task<TResult> GetDialogResult()
        {
            return taskCompletionSource.Task;
        }

        public void SetDialogResult(TResult result)
        {
            taskCompletionSource.TrySetResult(result);
        }
    }
}
