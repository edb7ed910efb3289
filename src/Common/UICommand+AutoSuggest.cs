/*
 * ShowAutoSuggestUICommand, of type ShowAutoSuggest, bundles what a pick list needs: the title and
 * control icon, the items with their icon, font type and color, the preselected object and two
 * permission flags. AutoSuggestResultCommand, of type AutoSuggestResult, pairs a selected item
 * with a Tag. Both Tag properties are untyped objects that are stored as given and never inspected
 * here.
 */
namespace RapidServiceRequest.Common {
    using RapidServiceRequest.Views.AutoSuggest;
    using RapidServiceRequest.Views.Controls;

    using System.Collections.Generic;

    using Xamarin.Forms;

    public class ShowAutoSuggestUICommand : UICommand {
        public object Tag { get; set; }

        public string Title { get; set; }

        public string ControlIcon { get; set; }

        public IconFontType ControlIconType { get; set; }

        public object SelectedObject { get; set; }

        public List<AutoCompleteItem> Items { get; set; }

        public string ItemIcon { get; set; }

        public IconFontType ItemIconType { get; set; }

        public Color ItemIconColor { get; set; }

        public bool AllowManualInput { get; set; }

        public bool AllowEmptySelection { get; set; }

        /// <summary>
        /// Arguments are positional in an unusual order: items come after the item icon settings,
        /// and allowEmptySelection comes before allowManualInput. Both flags default to false.
        /// </summary>
        public ShowAutoSuggestUICommand( object tag, string title, string controlIcon, IconFontType controlIconType, object selectedObject, string itemIcon, IconFontType itemIconType, Color itemIconColor, List<AutoCompleteItem> items, bool allowEmptySelection = false, bool allowManualInput = false )
        : base( UICommandType.ShowAutoSuggest ) {
            this.Tag = tag;
            this.Title = title;
            this.ControlIcon = controlIcon;
            this.ControlIconType = controlIconType;
            this.SelectedObject = selectedObject;
            this.Items = items;
            this.ItemIcon = itemIcon;
            this.ItemIconType = itemIconType;
            this.ItemIconColor = itemIconColor;
            this.AllowManualInput = allowManualInput;
            this.AllowEmptySelection = allowEmptySelection;
        }
    }

    public class AutoSuggestResultCommand : UICommand {
        public AutoSuggestResultCommand( object tag, object selectedItem ) : base( UICommandType.AutoSuggestResult ) {
            this.SelectedItem = selectedItem;
            this.Tag = tag;
        }

        /// <summary>
        /// Untyped, so receivers must cast it.
        /// </summary>
        public object SelectedItem { get; set; }

        public object Tag { get; set; }
    }
}
