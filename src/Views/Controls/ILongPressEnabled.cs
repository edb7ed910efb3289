/*
 * Lets a control report whether long press is enabled.
 */
namespace RapidServiceRequest.Views.Controls
{
    public interface ILongPressEnabled
    {
        bool IsLongPressEnabled { get; }
    }
}
