/*
 * Color properties of a status style, for the main element and its oval.
 */
namespace RapidServiceRequest.Views.Home
{
    public enum StatusStyleProperty
    {
        BackgroundColor,
        BorderColor,
        TextColor,
        OvalBackgroundColor,
        OvalBorderColor,
        OvalTextColor
    }
}
