/*
 * UI command of type ShowServiceClientDetail that carries the selected service client in its
 * ServiceClient property.
 */
namespace RapidServiceRequest.Common {
    using RapidServiceRequest.Models;

    public class ShowServiceClientDetailsCommand : UICommand {
        public ShowServiceClientDetailsCommand( ServiceClient sc ) : base( UICommandType.ShowServiceClientDetail )
        => this.ServiceClient = sc;

        public ServiceClient ServiceClient { get; set; }
    }
}
