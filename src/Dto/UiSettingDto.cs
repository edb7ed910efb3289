/*
 * Holds one configurable UI field setting as a plain data carrier with no behaviour: every string
 * property starts as null, SortOrder starts at 0 and the four flags start false, so any member a
 * source leaves unset keeps those defaults.
 */
using System;

namespace RapidServiceRequest.Dto
{
    public class UiSettingDto
    {
        public int ID { get; set; }
        public string Name { get; set; } = null;
        public string APIMapping { get; set; } = null;

        public string Label { get; set; } = null;
        public string DefaultValue { get; set; } = null;
        public string Category { get; set; } = null;
        public string Type { get; set; } = null;
        public bool IsRequired { get; set; }
        public bool IsHidden { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsInactive { get; set; }
        public string DisplayParams { get; set; } = null;
        /// <summary>
        /// Set explicitly to 0, which is the same value an int gets by default.
        /// </summary>
        public int SortOrder { get; set; } = 0;
        public string Validation { get; set; } = null;
        public string ValidationParams { get; set; } = null;
        public string ValidationMessage { get; set; } = null;
        public string TipText { get; set; } = null;
        public string ValueSourceURL { get; set; } = null;
        public string ValueSourceURLParams { get; set; } = null;
    }
}
