/*
 * ShowHome command with an optional follow-up action; a null ShowAction, the default, requests the
 * home view with none of the listed actions.
 */
namespace RapidServiceRequest.Common
{
    public class ShowHomeViewCommand : UICommand
    {
        public enum OnShowAction
        {
            ShowStatusChanges,
            ShowJobsiteVerificationRequests,
            ShowJobConfirmationRequests
        }

        public OnShowAction? ShowAction { get; set; }

        public ShowHomeViewCommand(OnShowAction? action = null) : base(UICommandType.ShowHome)
        {
            ShowAction = action;
        }
    }
}
