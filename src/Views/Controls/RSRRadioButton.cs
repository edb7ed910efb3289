/*
 * Defines a RadioButton that runs its bound Command with CommandParameter each time its checked
 * state changes. It subscribes to its own CheckedChanged event in the constructor, and Dispose
 * removes that subscription.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Controls
{
    public class RSRRadioButton : RadioButton, IDisposable
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RSRRadioButton), default(ICommand), BindingMode.TwoWay);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(RSRRadioButton), default(ICommand), BindingMode.TwoWay);

        public RSRRadioButton()
        {
            CheckedChanged += RSRRadioButton_CheckedChanged;
        }

        /// <summary>
        /// Runs on both checking and unchecking and never consults CanExecute. When two buttons
        /// bound to one command swap selection, the command runs twice.
        /// </summary>
        void RSRRadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (Command == null)
            {
                return;
            }

            Command?.Execute(CommandParameter);
        }

        /// <summary>
        /// After disposal, checked changes no longer reach the command, but the bindings stay in
        /// place.
        /// </summary>
        public void Dispose()
        {
            CheckedChanged -= RSRRadioButton_CheckedChanged;
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }
    }
}
