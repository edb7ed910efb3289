/*
 * ShowRequests command that names the job list tab to open. The constructor's
 * displayRequestSuccess argument is stored as HasNewRecord and is false by default.
 */
namespace RapidServiceRequest.Common
{
    public class ShowJobListCommand : UICommand {
        public enum JobsTab {
            Active,
            Upcoming,
            Completed,
            Pending
        }

        public JobsTab Tab { get; set; }
        public bool HasNewRecord { get; set; }

        public ShowJobListCommand( JobsTab tab, bool displayRequestSuccess = false ) : base( UICommandType.ShowRequests ) {
            this.Tab = tab;
            this.HasNewRecord = displayRequestSuccess;
        }
    }
}
