/*
 * Ways to show a view context: initialize, switch, push and repeek variants.
 */
namespace RapidServiceRequest.Common
{
    public enum UIViewContextShowType
    {
        Initialize = 0,
        SwitchOrInitialize,
        Push,
        RepeekOrPush,
        RepeekOrPushWithPop,
    }
}
