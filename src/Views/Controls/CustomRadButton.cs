/*
 * Subclasses Telerik's RadButton with an empty constructor, adding no members or behavior.
 */
using Telerik.XamarinForms.Input;

namespace RapidServiceRequest.Views.Controls
{
    public class CustomRadButton : RadButton
    {
        public CustomRadButton()
        {
        }
    }
}
