/*
 * What tapping an icon does: show a tooltip or show data.
 */
namespace RapidServiceRequest.Views.Controls
{
    public enum IconTapBehavior
    {
        ShowTooltip,

        ShowData,
    }
}
