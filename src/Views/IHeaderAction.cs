/*
 * Header contract holding UIHeaderFlags, with setters for a whole flag set or one group, and
 * routing of back and action taps.
 */
using RapidServiceRequest.Common;

namespace RapidServiceRequest.Views
{
    public interface IHeaderAction
    {
        UIHeaderFlags HeaderFlags { get; }

        void SetHeaderFlags(params UIHeaderFlags[] flags);

        void ReplaceHeaderFlag(UIHeaderFlags groupFlags, UIHeaderFlags newFlag);

        void RouteHeaderBackTapCommand(CommandRouteArg arg = null);

        void RouteHeaderActionTapCommand(HeaderActionTapCommandArg arg);
    }
}
