namespace RapidServiceRequest.Models
{
    /// <summary>
    /// Values of UiSetting.Type that the model checks.
    /// </summary>
    public static class FieldType
    {
        public const string option = "option";
        public const string checklist = "checklist";
        public const string @switch = "switch";
    }
}
