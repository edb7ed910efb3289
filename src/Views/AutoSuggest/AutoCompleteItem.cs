/*
 * Holds one auto-complete suggestion: the text shown, the text matched against, the object it
 * stands for, and a default-icon flag.
 */
using Telerik.XamarinForms.Input.AutoComplete;

namespace RapidServiceRequest.Views.AutoSuggest
{
    public class AutoCompleteItem
    {
        public AutoCompleteItem(string displayText, string queryText, object selectionObject, bool useDefaultIcon = false)
        {
            DisplayText = displayText;
            // A null query text falls back to the display text.
            QueryText = queryText ?? displayText;
            SelectionObject = selectionObject;
            UseDefaultIcon = useDefaultIcon;
        }

        public string DisplayText { get; set; }

        public string QueryText { get; set; }

        public object SelectionObject { get; set; }

        public bool UseDefaultIcon { get; set; }
    }
}
