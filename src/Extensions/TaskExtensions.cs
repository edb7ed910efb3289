/*
 * Starts a task without awaiting it. A failure goes to an optional handler instead of the caller.
 */
using System;
using System.Threading.Tasks;

namespace RapidServiceRequest.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// This is async void, so the caller gets nothing to await, and the method returns at the
        /// first incomplete await.
        /// </summary>
        public static async void RunSafely(this Task task, bool returnToCallingContext, Action<Exception> onException = null)
        {
            try
            {
                // When returnToCallingContext is false, the code after the await, including
                // onException, can run on a thread-pool thread instead of the UI context.
                await task.ConfigureAwait(returnToCallingContext);
            }

            catch (Exception ex) when (onException != null)
            {
                // The exception filter catches only when a handler is given. Without one, the
                // exception leaves the async void method, where no caller can catch it.
                onException(ex);
            }
        }
    }
}
