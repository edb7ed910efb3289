/*
 * Contract that triggers an action named by a string.
 */
namespace RapidServiceRequest.Services
{
    public interface INotificationActionService
    {
        void TriggerAction(string action);
    }
}
