// Stands in for Xamarin.Essentials' MainThread: runs the action at once when already on the main
// thread, otherwise hands it to Xamarin.Forms' Device.BeginInvokeOnMainThread or InvokeOnMainThreadAsync.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(action);
            }
            else
            {
                action();
            }
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
            => Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(funcTask) : funcTask();
    }
}
