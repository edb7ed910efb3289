// Stands in for the Android head's IKeyboardHelper: there is no soft keyboard to hide.
using RapidServiceRequest.Common;

namespace RapidServiceRequest.Droid
{
    internal class KeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        {
        }
    }
}
