/*
 * Runs a bound function with a bound parameter when a swipe item is invoked, then closes the
 * enclosing SwipeView. The function can be synchronous or return a task. The changed callbacks
 * keep only the last non-null function assigned, and the invoke handler tries the task version
 * first. The handler is attached in the constructor and removed only by Dispose. The bool each
 * function returns is discarded.
 */
using System;
using System.Threading.Tasks;
using RapidServiceRequest.Extensions;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Controls
{
    public class RSRSwipeItemView : SwipeItemView, IDisposable
    {
        public static readonly BindableProperty InvokeFunctionProperty = BindableProperty.Create(
                        "InvokeFunction",
                        typeof(Func<object, bool>),
                        typeof(RSRSwipeItemView),
                        default,
                        BindingMode.OneWay,
                        propertyChanged: InvokeFunctionPropertyChanged
        );

        public static readonly BindableProperty AsyncInvokeFunctionProperty = BindableProperty.Create(
                        "AsyncInvokeFunction",
                        typeof(Func<object, Task<bool>>),
                        typeof(RSRSwipeItemView),
                        default,
                        BindingMode.OneWay,
                        propertyChanged: AsyncInvokeFunctionPropertyChanged
        );

        /// <summary>
        /// Passed unchanged to whichever function runs, and may be null.
        /// </summary>
        public static readonly BindableProperty InvokeFunctionParameterProperty = BindableProperty.Create(
                        "InvokeFunctionParameter",
                        typeof(object),
                        typeof(RSRSwipeItemView),
                        default,
                        BindingMode.OneWay
        );

        public Func<object, bool> InvokeFunction
        {
            get { return (Func<object, bool>)GetValue(InvokeFunctionProperty); }
            set { SetValue(InvokeFunctionProperty, value); }
        }

        public Func<object, Task<bool>> AsyncInvokeFunction
        {
            get { return (Func<object, Task<bool>>)GetValue(AsyncInvokeFunctionProperty); }
            set { SetValue(AsyncInvokeFunctionProperty, value); }
        }

        public object InvokeFunctionParameter
        {
            get { return GetValue(InvokeFunctionParameterProperty); }
            set { SetValue(InvokeFunctionParameterProperty, value); }
        }

        /// <summary>
        /// Setting one function clears the other, so at most one is held. Clearing to null fires
        /// the other callback, which then leaves its own function as it is.
        /// </summary>
        private static void InvokeFunctionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Example: assigning a sync function nulls the async one. The async callback then sees
            // null and stops, so the chain ends after one step.
            if (newValue != null)
                ((RSRSwipeItemView)bindable).AsyncInvokeFunction = null;
        }

        private static void AsyncInvokeFunctionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != null)
                ((RSRSwipeItemView)bindable).InvokeFunction = null;
        }

        public RSRSwipeItemView()
        {
            Invoked += SwipeItemView_Invoked;
        }

        public async void SwipeItemView_Invoked(object sender, EventArgs args)
        {
            // The task is awaited before the close, so the SwipeView stays open while the async
            // function runs. If the task throws, the close is skipped.
            if (AsyncInvokeFunction != null)
                await AsyncInvokeFunction?.Invoke(InvokeFunctionParameter);
            else if (InvokeFunction != null)
                InvokeFunction?.Invoke(InvokeFunctionParameter);

            // The ?. skips the close when no SwipeView is returned.
            this.GetParent<SwipeView>()?.Close(true);
        }

        /// <summary>
        /// Only unhooks the Invoked handler and leaves the bound functions in place.
        /// </summary>
        public void Dispose()
        {
            Invoked -= SwipeItemView_Invoked;
        }
    }
}
