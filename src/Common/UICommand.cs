/*
 * Base UI command holding its mutable type, plus a base route argument with a Handled flag.
 */
namespace RapidServiceRequest.Common {
    public class UICommand {
        public UICommandType Type { get; set; }

        public UICommand( UICommandType type ) => this.Type = type;
    }

    public class CommandRouteArg {
        public bool Handled { get; set; }
    }
}
