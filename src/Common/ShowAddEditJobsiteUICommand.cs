/*
 * UI command that carries the jobsite to add or edit, with its command type chosen by the caller.
 */
namespace RapidServiceRequest.Common {
    using RapidServiceRequest.Models;

    public class ShowAddEditJobsiteUICommand : UICommand {
        public ShowAddEditJobsiteUICommand( UICommandType commandType, Jobsite jobsite ) : base( commandType ) => this.Jobsite = jobsite;

        public Jobsite Jobsite { get; set; }
    }
}
