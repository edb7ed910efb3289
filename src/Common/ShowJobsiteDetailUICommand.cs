/*
 * UI command with a caller-chosen type that carries a jobsite plus a PopPrevious flag, both set at
 * construction and mutable afterwards.
 */
namespace RapidServiceRequest.Common {
    using RapidServiceRequest.Models;

    public class ShowJobsiteDetailUICommand : UICommand {
        public ShowJobsiteDetailUICommand( UICommandType commandType, Jobsite jobsite, bool popPrevious ) : base( commandType ) {
            this.Jobsite = jobsite;
            this.PopPrevious = popPrevious;
        }

        public Jobsite Jobsite { get; set; }

        public bool PopPrevious { get; set; }
    }
}
