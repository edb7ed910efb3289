/*
 * Icon font families; UITab derives font family, size and padding from these.
 */
namespace RapidServiceRequest.Views.Controls
{
    public enum IconFontType
    {
        Unknown = 0,

        Material, 

        AwesomeRegular,

        AwesomeSolid,

        AwesomeBrands
    }
}
