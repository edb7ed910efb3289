/*
 * Platform hook for hiding the on-screen keyboard.
 */
namespace RapidServiceRequest.Common
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
