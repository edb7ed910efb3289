/*
 * Contract to show an earlier or the caller's view context, returning a bool.
 */
namespace RapidServiceRequest.Views
{
    public interface IShowFromViewContextMananger
    {
        bool ShowBackwardsFromActiveContext(object sender);

        bool ShowCallerContextFromActiveContext(object sender);
    }
}
