/*
 * Chooses the editor template for a work request field by switching on the field's Type and
 * returning one of the template properties assigned to the selector. An item that is not a field,
 * or a Type with no matching case, raises an exception rather than falling back to a default
 * template.
 */
using System;
using System.Linq;
using RapidServiceRequest.ViewModels.WorkRequests;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.WorkRequests
{
    /// <summary>
    /// picks a data a template based on the workrequest field "type" because I didn't
    /// make custom types inherited from work request field,so we have to have
    /// conditionals baesd on enums
    /// </summary>
    public class WorkRequesFieldEditorsTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each template is null until assigned, so a matching case whose template was never set
        /// returns null.
        /// </summary>
        public DataTemplate ListSelectionTemplate { get; set; }
        public DataTemplate DatePickerTemplate { get; set; }
        public DataTemplate TimePickerTemplate { get; set; }
        public DataTemplate SwitchTemplate { get; set; }
        public DataTemplate EntryInputTemplate { get; set; }
        public DataTemplate OptionGroupTemplate { get; set; }
        public DataTemplate ChecklistTemplate { get; set; }
        public DataTemplate LabelTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            WorkRequestField castedField = item as WorkRequestField;
            // Null items also fail this check, so castedField is non-null from here on.
            if (!(item is WorkRequestField))
            {
                throw new Exception("Invalid item");
            }
            switch (castedField.Type)
            {
                case WorkRequestFieldType.ListSelection:
                    return ListSelectionTemplate;
                case WorkRequestFieldType.DatePicker:
                    return DatePickerTemplate;
                case WorkRequestFieldType.TimePicker:
                    return TimePickerTemplate;
                case WorkRequestFieldType.Switch:
                    return SwitchTemplate;
                case WorkRequestFieldType.EntryInput:
                    return EntryInputTemplate;
                case WorkRequestFieldType.OptionGroup:
                    return OptionGroupTemplate;
                case WorkRequestFieldType.Label:
                    return LabelTemplate;
                // Any other Type value stops template selection with this exception.
                default:
                    throw new Exception("invalid item type");

            }

        }
    }
}
