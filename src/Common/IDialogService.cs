/*
 * Async dialog contract for error, confirmation and okay dialogs, each taking AppData and either a
 * title and message or a MessageWithTitle; confirmation dialogs return a bool.
 */
using System.Threading.Tasks;
using RapidServiceRequest.Data;

namespace RapidServiceRequest.Common
{
    public interface IDialogService
    {
        Task ShowErrorDialogAsync(AppData appData, string title, string message, string cancelButtonText = "");

        Task ShowErrorDialogAsync(AppData appData, MessageWithTitle msg, string cancelButtonText = "");

        /// <summary>
        /// Unlike the MessageWithTitle overload, this one requires both button texts.
        /// </summary>
        Task<bool> ShowConfirmationDialogAsync(AppData appData, string title, string message, string confirmButtonText, string cancelButtonText);

        Task<bool> ShowConfirmationDialogAsync(AppData appData, MessageWithTitle msg, string confirmButtonText = "", string cancelButtonText = "");

        Task ShowOkayDialogAsync(AppData appData, string title, string message, string okayButtonText);

        Task ShowOkayDialogAsync(AppData appData, MessageWithTitle msg, string okayButtonText = "");
    }
}
