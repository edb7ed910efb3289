/*
 * NavigationPage with a bindable TransitionType value, so the transition kind can be set in code
 * or bound.
 */
namespace RapidServiceRequest.Common {
    using Xamarin.Forms;

    public class TransitionNavigationPage : NavigationPage {
        /// <summary>
        /// The SlideFromLeft default applies to any instance whose TransitionType is never set,
        /// such as layers created without assigning it.
        /// </summary>
        public static readonly BindableProperty TransitionTypeProperty =
            BindableProperty.Create( nameof ( TransitionType ), typeof ( TransitionType ), typeof ( TransitionNavigationPage ), TransitionType.SlideFromLeft, BindingMode.OneWay );

        public TransitionType TransitionType {
            get => ( TransitionType ) this.GetValue( TransitionTypeProperty );
            set => this.SetValue( TransitionTypeProperty, value );
        }

        public TransitionNavigationPage() : base() {
        }

        public TransitionNavigationPage( Page root ) : base( root ) {
        }
    }
}
