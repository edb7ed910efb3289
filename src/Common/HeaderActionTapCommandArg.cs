/*
 * Route argument that records which header button mode was tapped and inherits the Handled flag.
 */
namespace RapidServiceRequest.Common {
    public class HeaderActionTapCommandArg : CommandRouteArg {
        public UIHeaderFlags TappedButtonMode { get; }

        public HeaderActionTapCommandArg( UIHeaderFlags tappedButtonMode ) => this.TappedButtonMode = tappedButtonMode;
    }
}
