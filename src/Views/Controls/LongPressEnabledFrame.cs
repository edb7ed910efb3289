/*
 * Defines a Frame that carries bindable command and parameter pairs for taps and long presses,
 * along with Tapped and LongPressed events whose subscribers are stored in public delegate fields.
 * The shown code only stores these values and handlers; it does not invoke them.
 * IsLongPressAvailable lets callers ask whether an enclosing ancestor has turned long presses on.
 * A small EventArgs type carries one arbitrary parameter.
 */
using System;
using System.Windows.Input;

using RapidServiceRequest.Extensions;

using Xamarin.Forms;

namespace RapidServiceRequest.Views.Controls
{
    public class LongPressEnabledFrame : Frame
    {
        /// <summary>
        /// All four properties bind two-way, so a value set on the control is pushed back to the
        /// bound source.
        /// </summary>
        public static readonly BindableProperty LongPressedCommandProperty = BindableProperty.Create(nameof(LongPressedCommand), typeof(ICommand), typeof(LongPressEnabledFrame), null, BindingMode.TwoWay);
        public static readonly BindableProperty LongPressedParameterProperty = BindableProperty.Create(nameof(LongPressedParameter), typeof(object), typeof(LongPressEnabledFrame), null, BindingMode.TwoWay);

        public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(LongPressEnabledFrame), null, BindingMode.TwoWay);
        public static readonly BindableProperty TappedParameterProperty = BindableProperty.Create(nameof(TappedParameter), typeof(object), typeof(LongPressEnabledFrame), null, BindingMode.TwoWay);

        public ICommand LongPressedCommand
        {
            get => (ICommand)GetValue(LongPressedCommandProperty);
            set => SetValue(LongPressedCommandProperty, value);
        }

        public object LongPressedParameter
        {
            get => GetValue(LongPressedParameterProperty);
            set => SetValue(LongPressedParameterProperty, value);
        }

        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        public object TappedParameter
        {
            get => GetValue(TappedParameterProperty);
            set => SetValue(TappedParameterProperty, value);
        }

        /// <summary>
        /// Yields true only when GetParent finds an ILongPressEnabled ancestor whose
        /// IsLongPressEnabled is true; a missing ancestor gives null, which compares unequal to
        /// true and yields false.
        /// </summary>
        public bool IsLongPressAvailable => this.GetParent<ILongPressEnabled>()?.IsLongPressEnabled == true;

        /// <summary>
        /// The custom accessors route subscriptions into the public LongPressedHandler field, so
        /// outside code holding the frame can invoke the subscribers directly, which a field-like
        /// event would not permit.
        /// </summary>
        public event EventHandler LongPressed
        {
            add => LongPressedHandler += value;
            remove => LongPressedHandler -= value;
        }

        public event EventHandler Tapped
        {
            add => TappedHandler += value;
            remove => TappedHandler -= value;
        }

        /// <summary>
        /// Each field stays null until the first handler is added, so any direct invocation needs a
        /// null check.
        /// </summary>
        public EventHandler LongPressedHandler;
        public EventHandler TappedHandler;
    }

    /// <summary>
    /// Event data carrying one arbitrary Parameter object.
    /// </summary>
    public class LongPressEnabledFrameEventArgs : EventArgs
    {
        public object Parameter { get; set; }
    }
}
