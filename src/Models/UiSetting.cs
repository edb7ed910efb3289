/*
 * Describes one configurable form field stored in the ui_setting SQLite table and turns its text
 * columns into runtime data. CreateFromDto copies a server DTO onto an instance.
 * ParseDisplayParams and ParseValidationParams expand the semicolon-separated key=value strings
 * into the [Ignore] properties, and ParseDefaultValue resolves DefaultValue into
 * DefaultValueParsed. ValueCast, CanCast and ValueDisplay convert, check or format an entered
 * value according to the Validation type string. ParseValidationParams depends on Validation
 * already being set, because bound values are converted by that type, and ParseDefaultValue gives
 * a different result depending on whether SelectionValues was loaded before it runs.
 */
using static RapidServiceRequest.Common.DateTimeUtil;
using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.ViewModels.WorkRequests;
using RapidServiceRequest.Views.Controls;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RapidServiceRequest.Models
{
    /// <summary>
    /// Columns hold raw configuration text; every property marked [Ignore] is derived from those
    /// columns at runtime and is never written to SQLite.
    /// </summary>
    [Table("ui_setting")]
    public class UiSetting : IFromDto<UiSetting, UiSettingDtoWithServiceClientId>, IID
    {
        #region Validation Data Parsing, Validation

        /// <summary>
        /// Converts v to the CLR type named by Validation, parsing its ToString() form, and returns
        /// null when parsing fails or v is null. For example, with integer validation "42" gives
        /// the int 42 and "4.2" gives null. A Validation value not handled below returns v
        /// unchanged.
        /// </summary>
        public object ValueCast(object v, string dateTimeFormat = null)
        {
            if (Validation == FieldValiationType.integer)
            {
                if (int.TryParse(v?.ToString(), out var result))
                {
                    return result;
                }

                return null;
            }

            if (Validation == FieldValiationType.@decimal)
            {
                if (decimal.TryParse(v?.ToString(), out var result))
                {
                    return result;
                }

                return null;
            }

            // A non-string value, even one that would format as text, yields null here.
            if (Validation == FieldValiationType.longtext)
            {
                return v as string;
            }

            if (Validation == FieldValiationType.@boolean)
            {
                if (bool.TryParse(v?.ToString(), out var result))
                {
                    return result;
                }

                return null;
            }

            if (Validation == FieldValiationType.date || Validation == FieldValiationType.smalldatetime)
            {
                // Without an explicit format the current culture decides how the text is read.
                // With a format, parsing is exact and culture-invariant, so "2024-01-05" only
                // matches a pattern such as "yyyy-MM-dd".
                if (dateTimeFormat.IsNullOrWhitespace())
                {
                    if (DateTime.TryParse(v?.ToString(), out var result))
                    {
                        return result;
                    }
                }
                else
                {
                    try
                    {
                        var result = DateTime.ParseExact(v?.ToString(), dateTimeFormat,
                            System.Globalization.CultureInfo.InvariantCulture);
                        return result;
                    }
                    catch (Exception ex)
                    {
                        // ParseExact throws on a null or non-matching string; the message is only
                        // logged and the method falls through to return null.
                        Console.WriteLine(ex?.Message);
                    }
                }

                return null;
            }

            return v;
        }

        /// <summary>
        /// Reports whether ValueCast-style parsing would succeed for v, without converting it. The
        /// date branch always uses culture-dependent DateTime.TryParse and takes no format
        /// argument, and an unhandled Validation gives false here while ValueCast passes the value
        /// through.
        /// </summary>
        public bool CanCast(object v)
        {
            if (Validation == FieldValiationType.integer)
            {
                return int.TryParse(v?.ToString(), out _);
            }

            if (Validation == FieldValiationType.@decimal)
            {
                return decimal.TryParse(v?.ToString(), out _);
            }

            if (Validation == FieldValiationType.longtext)
            {
                return v is string;
            }

            if (Validation == FieldValiationType.@boolean)
            {
                return bool.TryParse(v?.ToString(), out _);
            }

            if (Validation == FieldValiationType.date || Validation == FieldValiationType.smalldatetime)
            {
                return DateTime.TryParse(v?.ToString(), out var result);
            }

            return false;
        }

        /// <summary>
        /// Formats v for showing in the UI by parsing it with the type from Validation and
        /// re-formatting it, returning null when parsing fails. An unhandled Validation falls back
        /// to v?.ToString().
        /// </summary>
        public string ValueDisplay(object v)
        {
            if (Validation == FieldValiationType.integer)
            {
                if (int.TryParse(v?.ToString(), out var result))
                {
                    // "D" prints the integer's plain digits, so 0042 parses to 42 and displays as
                    // "42".
                    return result.ToString("D");
                }

                return null;
            }

            if (Validation == FieldValiationType.@decimal)
            {
                if (decimal.TryParse(v?.ToString(), out var result))
                {
                    // "F" prints fixed-point with the current culture's default number of
                    // decimals; under two-decimal settings 3.456 becomes "3.46".
                    return result.ToString("F");
                }

                return null;
            }

            if (Validation == FieldValiationType.longtext)
            {
                return v as string;
            }

            if (Validation == FieldValiationType.@boolean)
            {
                if (bool.TryParse(v?.ToString(), out var result))
                {
                    return result.ToString();
                }

                return null;
            }

            if (Validation == FieldValiationType.date)
            {
                if (DateTime.TryParse(v?.ToString(), out var result))
                {
                    // In a .NET custom format the "/" is replaced by the current culture's date
                    // separator, so the output is only slash-separated under cultures that use
                    // slashes.
                    return result.ToString("MM/dd/yyyy");
                }

                return null;
            }

            if (Validation == FieldValiationType.smalldatetime)
            {
                if (DateTime.TryParse(v?.ToString(), out var result))
                {
                    return result.ToString(Constants.TimeFormat);
                }

                return null;
            }

            return v?.ToString();
        }
        #endregion

        #region DB Properties
        /// <summary>
        /// SQLite assigns this on insert; CreateFromDto never sets it, so a freshly built instance
        /// keeps 0 until it is stored.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("id")]
        public int ID { get; set; }

        [Column("service_client_id")]
        public int ServiceClientID { get; set; }

        [Column("service_client_contractor_id")]
        public int ServiceClientContractorID { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("api_mapping")]
        public string APIMapping { get; set; }

        [Column("label")]
        public string Label { get; set; }

        /// <summary>
        /// Either a literal, or a tag whose part before the first "=" is passed to
        /// ExtractSingleObjectAndProperty; ParseDefaultValue handles both.
        /// </summary>
        [Column("default_value")]
        public string DefaultValue { get; set; }

        [Column("category")]
        public string Category { get; set; }

        [Column("type")]
        public string Type { get; set; }

        [Column("is_required")]
        public bool IsRequired { get; set; }

        [Column("is_hidden")]
        public bool IsHidden { get; set; }

        [Column("is_read_only")]
        public bool IsReadOnly { get; set; }

        [Column("is_inactive")]
        public bool IsInactive { get; set; }

        /// <summary>
        /// Semicolon-separated key=value pairs whose keys come from UiDisplayParams, read by
        /// ParseDisplayParams.
        /// </summary>
        [Column("display_params")]
        public string DisplayParams { get; set; }

        [Column("sort_order")]
        public int SortOrder { get; set; }

        /// <summary>
        /// Type name compared with the FieldValiationType constants; it selects the parsing used by
        /// ValueCast, CanCast, ValueDisplay, AddValue and ParseDefaultValue.
        /// </summary>
        [Column("validation")]
        public string Validation { get; set; }

        /// <summary>
        /// Semicolon-separated key=value pairs whose keys come from UiValidationParams, read by
        /// ParseValidationParams. Values are split on ";" and "=", so neither character can appear
        /// inside a value.
        /// </summary>
        [Column("validation_params")]
        public string ValidationParams { get; set; }

        [Column("validation_message")]
        public string ValidationMessage { get; set; }

        [Column("tip_text")]
        public string TipText { get; set; }

        [Column("value_source_url")]
        public string ValueSourceURL { get; set; }

        [Column("value_source_url_params")]
        public string ValueSourceURLParams { get; set; }

        #endregion
        #region IFromDto
        /// <summary>
        /// Fills this instance from the DTO and returns it, so it can be used as new
        /// UiSetting().CreateFromDto(dto). ServiceClientID and ServiceClientContractorID come from
        /// the wrapper, and every other column comes from dto.UiSetting. ID and the derived
        /// [Ignore] properties are left untouched, so the parse methods still have to be called
        /// afterwards.
        /// </summary>
        public UiSetting CreateFromDto(UiSettingDtoWithServiceClientId dto)
        {
            ServiceClientID = dto.ServiceClientID;
            ServiceClientContractorID = dto.ServiceClientContractorID;
            Name = dto.UiSetting.Name;
            APIMapping = dto.UiSetting.APIMapping;
            Label = dto.UiSetting.Label;
            DefaultValue = dto.UiSetting.DefaultValue;
            Category = dto.UiSetting.Category;
            Type = dto.UiSetting.Type;
            IsRequired = dto.UiSetting.IsRequired;
            IsHidden = dto.UiSetting.IsHidden;
            IsReadOnly = dto.UiSetting.IsReadOnly;
            IsInactive = dto.UiSetting.IsInactive;
            DisplayParams = dto.UiSetting.DisplayParams;
            SortOrder = dto.UiSetting.SortOrder;
            Validation = dto.UiSetting.Validation;
            ValidationParams = dto.UiSetting.ValidationParams;
            ValidationMessage = dto.UiSetting.ValidationMessage;
            TipText = dto.UiSetting.TipText;
            ValueSourceURL = dto.UiSetting.ValueSourceURL;
            ValueSourceURLParams = dto.UiSetting.ValueSourceURLParams;

            return this;
        }
        #endregion
        #region View Postioning Properties

        /// <summary>
        /// True when ParseValidationParams produced at least one activate condition; a null
        /// Activate list gives false because the lifted comparison null &gt; 0 is false.
        /// </summary>
        [Ignore]
        public bool LazyLoadingSelection => Activate?.Count > 0;

        /// <summary>
        /// Result of ParseDefaultValue: a typed value, a selection item or raw text. It stays at
        /// its previous value whenever that method finds nothing to assign.
        /// </summary>
        [Ignore]
        public object DefaultValueParsed { get; set; }

        /// <summary>
        /// Display and Activate hold the flattened conditions from the display and activate
        /// validation params; DisplayOr and ActivateOr record whether "||" appeared in them.
        /// </summary>
        [Ignore]
        public List<FieldWithRequiredValue> Display { get; set; } = new List<FieldWithRequiredValue>();

        [Ignore]
        public List<FieldWithRequiredValue> Activate { get; set; } = new List<FieldWithRequiredValue>();
        [Ignore]
        public string Icon { get; set; }

        [Ignore]
        public IconFontType IconType { get; set; }

        [Ignore]
        public string Format { get; set; }

        /// <summary>
        /// When non-null, ParseDefaultValue matches DefaultValue against each item's Key instead of
        /// parsing it.
        /// </summary>
        [Ignore]
        public List<UiSettingUniversalDataDto> SelectionValues { get; set; }

        [Ignore]
        public DateTime? LastSelectionValuesLoad { get; set; }

        /// <summary>
        /// Only ever set to true by ParseValidationParams, never reset, so a second parse on the
        /// same instance cannot clear it.
        /// </summary>
        [Ignore]
        public bool ActivateOr { get; set; }

        [Ignore]
        public bool DisplayOr { get; set; }

        /// <summary>
        /// LT, GT, LTE and GTE hold bounds converted by AddValue according to Validation; the LTF,
        /// GTF, LTEF and GTEF lists below keep their entries as raw strings.
        /// </summary>
        [Ignore]
        public List<object> LT { get; set; } = new List<object>();

        [Ignore]
        public List<object> GT { get; set; } = new List<object>();

        [Ignore]
        public List<object> LTE { get; set; } = new List<object>();

        [Ignore]
        public List<object> GTE { get; set; } = new List<object>();

        [Ignore]
        public List<string> LTF { get; set; } = new List<string>();

        [Ignore]
        public List<string> GTF { get; set; } = new List<string>();

        [Ignore]
        public List<string> LTEF { get; set; } = new List<string>();

        [Ignore]
        public List<string> GTEF { get; set; } = new List<string>();

        /// <summary>
        /// Also converted by AddValue, so "maxchar=50" gives the int 50 for integer validation and
        /// the string "50" for longtext.
        /// </summary>
        [Ignore]
        public List<object> Maxchar { get; set; } = new List<object>();

        [Ignore]
        public int? Overlap { get; set; }

        /// <summary>
        /// Reads DisplayParams into Icon, IconType and Format. Keys are matched case-sensitively,
        /// unknown keys are ignored, and a repeated key keeps the last value. For example,
        /// "icon=star;format=localtime" sets Icon to "star" and Format to "localtime".
        /// </summary>
        public void ParseDisplayParams()
        {
            if (DisplayParams != null)
            {
                var splitted = DisplayParams.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var displayParam in splitted)
                {
                    // Only the text between the first and second "=" is used as the value; a known
                    // key with no "=" throws IndexOutOfRangeException on splittedParam[1].
                    var splittedParam = displayParam.Split('=');
                    switch (splittedParam[0])
                    {
                        case UiDisplayParams.ICON:
                            Icon = splittedParam[1];
                            break;
                        case UiDisplayParams.ICON_TYPE:
                            // Enum.TryParse is case-sensitive here and also accepts numeric
                            // strings; any text it cannot parse gives IconFontType.Unknown.
                            if (Enum.TryParse<IconFontType>(splittedParam[1], out var type))
                            {
                                IconType = type;
                            }
                            else
                                IconType = IconFontType.Unknown;
                            break;
                        case UiDisplayParams.FORMAT:
                            Format = splittedParam[1];
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads ValidationParams into the condition and bound properties. It uses Validation
        /// through AddValue, so Validation must be set first. Each recognized key replaces the list
        /// built by a default initializer or an earlier occurrence, and unknown keys are ignored.
        /// </summary>
        public void ParseValidationParams()
        {
            if (ValidationParams != null)
            {
                var splitted = ValidationParams.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var validationParam in splitted)
                {
                    var splittedParam = validationParam.Split('=');
                    switch ((splittedParam[0]))
                    {
                        case UiValidationParams.ACTIVATE:
                            // The "||" check is made on the whole value, while
                            // ReturnArrayFieldWithRequiredValue flattens both "&&" and "||" parts
                            // into a single list, so this flag is the only record of which joiner
                            // was used.
                            if (splittedParam[1].Contains("||"))
                            {
                                ActivateOr = true;
                            }

                            Activate = ReturnArrayFieldWithRequiredValue(splittedParam[1]);
                            break;

                        case UiValidationParams.DISPLAY:
                            if (splittedParam[1].Contains("||"))
                            {
                                DisplayOr = true;
                            }

                            Display = ReturnArrayFieldWithRequiredValue(splittedParam[1]);
                            break;

                        case UiValidationParams.OVERLAP:
                            // int.Parse throws FormatException for a non-integer value, and that
                            // exception leaves ParseValidationParams before any later key is read.
                            Overlap = int.Parse(splittedParam[1]);
                            break;

                        case UiValidationParams.LTE:
                            LTE = ReturnArrayObject(splittedParam[1]);
                            break;

                        case UiValidationParams.LT:
                            LT = ReturnArrayObject(splittedParam[1]);
                            break;

                        case UiValidationParams.GT:
                            GT = ReturnArrayObject(splittedParam[1]);
                            break;

                        case UiValidationParams.GTE:
                            GTE = ReturnArrayObject(splittedParam[1]);
                            break;

                        case UiValidationParams.LTEF:
                            LTEF = ReturnArrayString(splittedParam[1]);
                            break;

                        case UiValidationParams.LTF:
                            LTF = ReturnArrayString(splittedParam[1]);
                            break;

                        case UiValidationParams.GTF:
                            GTF = ReturnArrayString(splittedParam[1]);
                            break;

                        case UiValidationParams.GTEF:
                            GTEF = ReturnArrayString(splittedParam[1]);
                            break;

                        case UiValidationParams.MAXCHAR:
                            Maxchar = ReturnArrayObject(splittedParam[1]);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Converts one bound value by Validation; decimal.Parse, int.Parse and DateTime.Parse
        /// throw on bad text. Date and boolean validation fall to the default branch, so their
        /// bounds stay strings, while smalldatetime bounds become DateTime.
        /// </summary>
        private object AddValue(string value)
        {
            switch (Validation)
            {
                case FieldValiationType.@decimal:
                    return decimal.Parse(value);
                case FieldValiationType.integer:
                    return int.Parse(value);
                case FieldValiationType.longtext:
                    return value.ToString();
                case FieldValiationType.smalldatetime:
                    return DateTime.Parse(value);
                default:
                    return value;
            }
        }

        /// <summary>
        /// Splits a bound value on "&amp;&amp;" or "||" and converts each part with AddValue; with
        /// integer validation "5||10" gives [5, 10] and "5" gives [5].
        /// </summary>
        private List<object> ReturnArrayObject(string splittedParam)
        {
            List<object> result = new List<object>();
            if (splittedParam.Contains("&&"))
            {
                result = splittedParam.Split(new string[] { "&&" }, StringSplitOptions.RemoveEmptyEntries).Select(p => AddValue(p)).ToList();
            }
            // When both joiners occur, this "||" split replaces the "&&" result, so "1&&2||3"
            // yields the parts "1&&2" and "3".
            if (splittedParam.Contains("||"))
            {
                result = splittedParam.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries).Select(p => AddValue(p)).ToList();
            }
            // A value with no joiner becomes a one-item list; an empty value still reaches
            // AddValue.
            if (!splittedParam.Contains("||") && !splittedParam.Contains("&&"))
            {
                result.Add(AddValue(splittedParam));
            }

            return result;
        }
        /// <summary>
        /// Same splitting as ReturnArrayObject but without conversion, so each part stays a string.
        /// </summary>
        private List<string> ReturnArrayString(string splittedParam)
        {
            List<string> result = new List<string>();
            if (splittedParam.Contains("&&"))
            {
                result = splittedParam.Split(new string[] { "&&" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            if (splittedParam.Contains("||"))
            {
                result = (splittedParam.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries)).ToList();
            }
            if (!splittedParam.Contains("||") && !splittedParam.Contains("&&"))
            {
                result.Add(splittedParam);
            }

            return result;
        }

        /// <summary>
        /// Turns an activate or display value into one FieldWithRequiredValue per "field:value"
        /// token, splitting on "&amp;&amp;" and then on every "||".
        /// </summary>
        private List<FieldWithRequiredValue> ReturnArrayFieldWithRequiredValue(string splittedParam)
        {
            // Wrapping the single string in a list and using SelectMany gives the same parts as
            // one Split on "&&".
            var parentSplit = new List<string>() { splittedParam }.SelectMany(p => p.Split(new string[] { "&&" }, StringSplitOptions.RemoveEmptyEntries)).ToList();
            // For example, "status:open||priority:^low" gives {status, "open", true} and
            // {priority, "low", false}.
            return parentSplit.SelectMany(p => p.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries)).Select(p =>
               {
                   var split = p.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                   var fields = new FieldWithRequiredValue() { Field = split[0] };

                   if (split.Length > 1)
                   {
                       // A leading "^" is removed from the stored value and marks the condition
                       // with RequiredCompareResult false; without it the flag is true.
                       if (split[1].StartsWith("^"))
                       {
                           fields.ValueRegex = split[1].Substring(1);
                           fields.RequiredCompareResult = false;
                       }
                       else
                       {
                           fields.ValueRegex = split[1];
                           fields.RequiredCompareResult = true;
                       }
                   }

                   // A token with nothing after ":" keeps a null ValueRegex and
                   // RequiredCompareResult false.
                   return fields;
               }).ToList();
        }

        /// <summary>
        /// Sets DefaultValueParsed from DefaultValue. A value whose part before the first "=" is
        /// recognized as an Object.Property tag is read from the matching context object; otherwise
        /// the first applicable rule below decides, and later rules are never reached. A failed
        /// parse leaves DefaultValueParsed as it was.
        /// </summary>
        public void ParseDefaultValue(ServiceClient serviceClient, User user, Jobsite jobsite, EquipmentSize equipment, List<WorkRequestField> fields = null)
        {
            if (DefaultValue.IsNullOrWhitespace())
            {
                return;
            }

            // Split.Length is zero only when DefaultValue consists entirely of "=" characters,
            // such as "==".
            var split = DefaultValue.Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries);

            if (split.Length == 0)
            {
                return;
            }

            var twoPartTag = split[0].ExtractSingleObjectAndProperty();
            if (twoPartTag != null)
            {
                object value = null;
                if (twoPartTag.Object == "ServiceClient")
                {
                    value = serviceClient.GetPropertyValueOrTypeDefault(twoPartTag.Property);
                }
                else if (twoPartTag.Object == "Jobsite")
                {
                    value = jobsite.GetPropertyValueOrTypeDefault(twoPartTag.Property);
                }
                else if (twoPartTag.Object == "Equipment")
                {
                    value = equipment.GetPropertyValueOrTypeDefault(twoPartTag.Property);
                }
                else if (twoPartTag.Object == "User")
                {
                    value = user.GetPropertyValueOrTypeDefault(twoPartTag.Property);
                }
                else if (twoPartTag.Object == "WorkRequest")
                {
                    // Reads the current value of another field whose UiSetting.Name equals the
                    // property; a null fields list or no match gives null.
                    value = fields?.FirstOrDefault(p => p.UiSetting.Name == twoPartTag.Property)?.Value;
                }

                // A null lookup result does not overwrite an earlier DefaultValueParsed, and the
                // method returns either way, so a tagged default never falls back to literal
                // parsing.
                if (value != null)
                {
                    DefaultValueParsed = value;
                }

                return;
            }

            if (Type == FieldType.option)
            {
                DefaultValueParsed = DefaultValue;
                return;
            }

            if (Type == FieldType.checklist)
            {
                return;
            }
            
            // This check runs before the type and validation branches, so once selection values
            // are loaded the default becomes the item whose Key equals the whole DefaultValue, or
            // null when none matches. If they are not loaded yet, the value is parsed by type
            // below instead.
            if (SelectionValues != null)
            {
                DefaultValueParsed = SelectionValues.FirstOrDefault(p => p.Key == DefaultValue);
                return;
            }

            // bool.TryParse ignores case and surrounding whitespace, so "True" and " false " both
            // parse.
            if (Type == FieldType.@switch)
            {
                if (bool.TryParse(DefaultValue, out var result))
                {
                    DefaultValueParsed = result;
                }

                return;
            }

            if (Validation == FieldValiationType.integer)
            {
                if (int.TryParse(DefaultValue, out var result))
                {
                    DefaultValueParsed = result;
                }

                return;
            }

            if (Validation == FieldValiationType.date)
            {
                if (DateTime.TryParse(DefaultValue, out var result))
                {
                    DefaultValueParsed = result;
                }

                return;
            }

            // Handled the same way as date; both use culture-dependent DateTime.TryParse.
            if (Validation == FieldValiationType.smalldatetime)
            {
                if (DateTime.TryParse(DefaultValue, out var result))
                {
                    DefaultValueParsed = result;
                }

                return;
            }

            if (Validation == FieldValiationType.@decimal)
            {
                if (decimal.TryParse(DefaultValue, out var result))
                {
                    DefaultValueParsed = result;
                }

                return;
            }

            if (Validation == FieldValiationType.longtext)
            {
                if (DefaultValue != null)
                {
                    DefaultValueParsed = DefaultValue;
                }

                return;
            }

            // Boolean validation without a switch Type and any unhandled validation keep the raw
            // text.
            DefaultValueParsed = DefaultValue;
        }
        #endregion
    }

    /// <summary>
    /// One condition built by ReturnArrayFieldWithRequiredValue: the field name, the value text
    /// after ":" with any leading "^" removed, and whether that "^" was absent.
    /// </summary>
    public class FieldWithRequiredValue
    {
        public string Field { get; set; }
        public string ValueRegex { get; set; }
        public bool RequiredCompareResult { get; set; }
    }

    /// <summary>
    /// Keys recognized in ValidationParams; the switch compares them case-sensitively, so "LTE" is
    /// not treated as "lte".
    /// </summary>
    public class UiValidationParams
    {
        public const string ACTIVATE = "activate";
        public const string DISPLAY = "display";
        public const string OVERLAP = "overlap";
        public const string LTE = "lte";
        public const string LT = "lt";
        public const string GT = "gt";
        public const string GTE = "gte";
        public const string LTEF = "ltef";
        public const string LTF = "ltf";
        public const string GTF = "gtf";
        public const string GTEF = "gtef";
        public const string MAXCHAR = "maxchar";
    }

    /// <summary>
    /// Keys recognized in DisplayParams by ParseDisplayParams, also compared case-sensitively.
    /// </summary>
    public class UiDisplayParams
    {
        public const string ICON = "icon";
        public const string ICON_TYPE = "icontype";
        public const string FORMAT = "format";
    }

    /// <summary>
    /// Values the format display param can carry.
    /// </summary>
    public class UiDisplayParamsFormatValue
    {
        public const string LOCATION = "location";
        public const string LOCAL_TIME = "localtime";
    }
}
