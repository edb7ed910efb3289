/*
 * Job detail commands share a base that stores the Job. The two concrete classes differ only in
 * the UICommandType they pass: ShowJobDetails or ShowCompletedJobDetails.
 */
namespace RapidServiceRequest.Common
{
    using RapidServiceRequest.Models;

    public abstract class ShowJobDetailsBaseCommand : UICommand {
        public Job Job {
            get; set;
        }
        /// <summary>
        /// Protected, so a subclass fixes the type.
        /// </summary>
        protected ShowJobDetailsBaseCommand( UICommandType type, Job job ) : base (type) => this.Job = job;
    }

    public class ShowJobDetailsCommand : ShowJobDetailsBaseCommand {
        public ShowJobDetailsCommand( Job job ) : base( UICommandType.ShowJobDetails, job ) {}
    }

    public class ShowCompletedJobDetailsCommand : ShowJobDetailsBaseCommand {
        public ShowCompletedJobDetailsCommand( Job job ) : base( UICommandType.ShowCompletedJobDetails, job ) { }
    }
}
