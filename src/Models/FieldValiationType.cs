/*
 * String constants that a UI setting's Validation value is compared with; the @ prefix lets
 * decimal serve as a name.
 */
namespace RapidServiceRequest.Models
{
    /// <summary>
    /// Values of UiSetting.Validation.
    /// </summary>
    public static class FieldValiationType
    {
        public const string integer = "integer";
        public const string @decimal = "decimal";
        public const string longtext = "longtext";
        public const string @boolean = "boolean";
        public const string date = "date";
        public const string smalldatetime = "smalldatetime";
    }
}
