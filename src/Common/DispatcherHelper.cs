/*
 * Queues actions onto the Xamarin.Forms main thread or runs them on a thread-pool thread,
 * optionally after a delay in milliseconds. Every method returns at once and does not wait for the
 * action.
 */
namespace RapidServiceRequest.Common
{
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    internal static class DispatcherHelper
    {
        /// <summary>
        /// dObject only serves as the extension target. The action is queued on the main thread
        /// without any delay.
        /// </summary>
        public static void PostOnUIThread(this BindableObject dObject, Action action)
        {
            Device.BeginInvokeOnMainThread(() => action());
        }

        public static void PostOnUIThread(Action uiAction)
        {
            PostOnUIThreadAfter(uiAction, 0);
        }

        public static void PostOnUIThreadAfter(Action uiAction, int milliseconds = 0)
        {
            Task.Run(async () =>
            {
                // A value of zero or less skips the delay, so the action is queued on the main
                // thread right away.
                if (milliseconds > 0)
                {
                    await Task.Delay(milliseconds);
                }

                Device.BeginInvokeOnMainThread(() => uiAction());
            });
        }

        public static void PostOnBackgroundThreadAfter(int milliseconds, Action action)
        {
            Task.Run(async () =>
            {
                if (milliseconds > 0)
                {
                    await Task.Delay(milliseconds);
                }

                // This runs on the thread-pool thread, not the UI thread.
                action();
            });
        }
    }
}
