// Stands in for Telerik's RadButton: a Xamarin.Forms Button (Text, Command, Clicked, Padding, colours).
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public class RadButton : Button
    {
    }
}
