/*
 * Actions a notification click can trigger, numbered from zero.
 */
namespace RapidServiceRequest.Models
{
    public enum RapidServiceRequestAction
    {
        StatusChangeNotificationClickAction = 0,
        JobsiteVerificationClickAction,
        JobConfirmationClickAction
    }
}
