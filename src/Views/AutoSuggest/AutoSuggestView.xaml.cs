/*
 * Shows a full-screen pick list and reports the user's choice back through
 * AutoSuggestResultCommand when the view hides. PreShown copies the header text, icon, tag and the
 * manual-input and empty-selection options from a ShowAutoSuggestUICommand. OnShown then wraps the
 * command's items, shows all of them and preselects the matching item. Typing filters and
 * highlights the list, and tapping an item or the header select action ends the view. Selection
 * lives only in the IsSelected flags of originalItems. Input handlers are detached while the code
 * changes the entry text itself, then attached again.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.AutoSuggest
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoSuggestView : RSRScreenContentView
    {
        /// <summary>
        /// The filtered subset bound to the list; DisplayedItems_CollectionChanged ties the
        /// divider's visibility to its count.
        /// </summary>
        private readonly RangeEnabledObservableCollection<AutoCompleteItemWithHighlight> displayedItems = new RangeEnabledObservableCollection<AutoCompleteItemWithHighlight>();
        /// <summary>
        /// Shared by every wrapped item, so invoking an item's quick-selection command closes the
        /// view at once and returns the command parameter as the result.
        /// </summary>
        private readonly ICommand quickSelectionCommandMain;
        private string headerIcon;
        private string headerLabel;
        private Controls.IconFontType headerIconType;
        /// <summary>
        /// Copied from the show command and passed back in every result so the caller can match the
        /// answer to its request.
        /// </summary>
        private object tag;

        private bool allowManualInput;

        private bool allowEmptySelection;

        public override string HeaderIcon => headerIcon;
        public override string HeaderLabel => headerLabel;
        public override Controls.IconFontType HeaderIconType => headerIconType;

        /// <summary>
        /// The full wrapped list, built in OnShown; filtering reads it and selection is stored only
        /// in its items' flags, so it must be set before any handler runs.
        /// </summary>
        private List<AutoCompleteItemWithHighlight> originalItems;

        public AutoSuggestView()
        {
            InitializeComponent();
            quickSelectionCommandMain = new Command<object>((selectedItem) =>
            {
                HideViewOnFullScreen(this, this, new AutoSuggestResultCommand(tag, selectedItem));
            });
        }

        public override void PreShown(object sender, UICommand arg)
        {
            base.PreShown(sender, arg);
            // Flags are set before the type check, so any argument still gets a back-close button
            // and a disabled select action.
            SetHeaderFlags(UIHeaderFlags.BackClose, UIHeaderFlags.BackEnabled, UIHeaderFlags.ActionSelect, UIHeaderFlags.ActionDisabled);
            // With another command type the fields keep their values from the previous show.
            if (!(arg is ShowAutoSuggestUICommand cmd)) return;

            tag = cmd.Tag;
            headerLabel = cmd.Title;
            headerIcon = cmd.ControlIcon;
            headerIconType = cmd.ControlIconType;
            allowManualInput = cmd.AllowManualInput;
            allowEmptySelection = cmd.AllowEmptySelection;
        }

        public override void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);
            SetHeaderFlags(UIHeaderFlags.BackClose, UIHeaderFlags.BackEnabled, UIHeaderFlags.ActionSelect, UIHeaderFlags.ActionDisabled);
            if (!(arg is ShowAutoSuggestUICommand cmd)) return;

            // Detaching first keeps the EntryText assignments below from running the filter and
            // stops repeated shows from adding handlers twice; AttachEventHandlers at the end
            // restores them.
            DetachEventHandlers();

            displayedItems.CollectionChanged += DisplayedItems_CollectionChanged;

            // Item icon, icon type and color come from the command and apply to every item, except
            // the icon and type of items that use the default icon.
            originalItems = cmd.Items.Select(p => new AutoCompleteItemWithHighlight(p, quickSelectionCommandMain, cmd.ItemIcon, cmd.ItemIconType, cmd.ItemIconColor)).ToList();
            displayedItems.Clear();
            displayedItems.Replace(originalItems);
            SuggestionsListView.IsVisible = true;
            SuggestionsListView.ItemsSource = displayedItems;

            // When nothing matches SelectedObject, the entry is emptied and SetSelectedItem(null)
            // clears all flags, yet the select action is still enabled.
            if (cmd.SelectedObject != null)
            {
                var selectedItem = originalItems.FirstOrDefault(p => cmd.SelectedObject == p.SelectionObject);
                ManualEntryInput.EntryText = selectedItem?.DisplayText ?? string.Empty;

                if (selectedItem != null)
                {
                    SuggestionsListView.ScrollTo(selectedItem, ScrollToPosition.Start, true);
                }

                SetSelectedItem(selectedItem);
                ReplaceHeaderFlag(UIHeaderFlags.ActionStates, UIHeaderFlags.ActionEnabled);
            }
            else
            {
                ManualEntryInput.EntryText = string.Empty;
            }

            ManualEntryInput.IsEmptySelectionEnabled = allowEmptySelection;
            ManualEntryInput.FocusEntry();
            AttachEventHandlers();
        }



        /// <summary>
        /// Resets the view so the next OnShown starts with no items, no handlers and empty text;
        /// handlers are detached before the text is cleared so clearing does not filter.
        /// </summary>
        public override void OnHide()
        {
            base.OnHide();
            SuggestionsListView.IsVisible = false;
            displayedItems.CollectionChanged -= DisplayedItems_CollectionChanged;
            displayedItems.Clear();
            DetachEventHandlers();
            ManualEntryInput.EntryText = string.Empty;
        }

        /// <summary>
        /// Hides without a result command, so the caller receives no answer.
        /// </summary>
        public override void BackCommandReceived(CommandRouteArg arg)
        {
            arg.Handled = true;
            HideViewOnFullScreen(this, this);
        }

        /// <summary>
        /// Picks the result in order: the selected item's selection object, then the typed text
        /// when manual input is allowed (null if blank), then null when empty selection is allowed.
        /// For example, with manual input on, empty selection off and text "  ", it returns without
        /// hiding.
        /// </summary>
        public override void HeaderActionTapCommandReceived(HeaderActionTapCommandArg arg)
        {
            arg.Handled = true;
            var selectedItem = GetSelectedItem();

            if (selectedItem != null)
            {
                HideViewOnFullScreen(this, this, new AutoSuggestResultCommand(tag, selectedItem.SelectionObject));
            }
            else
            {
                if (allowManualInput)
                {
                    var enteredText = ManualEntryInput.EntryText;
                    if (!allowEmptySelection && enteredText.IsNullOrWhitespace()) return;
                    if (enteredText.IsNullOrWhitespace()) enteredText = null;
                    HideViewOnFullScreen(this, this, new AutoSuggestResultCommand(tag, enteredText));
                }
                else
                {
                    if (allowEmptySelection) HideViewOnFullScreen(this, this, new AutoSuggestResultCommand(tag, null));
                }
            }
        }

        /// <summary>
        /// Handlers are detached while the item's text goes into the entry, so the list keeps its
        /// current filter instead of narrowing to that text.
        /// </summary>
        private void SuggestionsListView_ItemTapped(object sender, ItemTappedEventArgs args)
        {
            var selectedItem = args.Item as AutoCompleteItemWithHighlight;
            if (selectedItem == null) return;
            DetachEventHandlers();
            ManualEntryInput.EntryText = selectedItem.DisplayText;
            SetSelectedItem(selectedItem);
            UpdateActionButtonState();
            AttachEventHandlers();
        }

        /// <summary>
        /// Clears old highlights, then keeps items whose QueryText contains the lowercased text;
        /// blank text keeps all, and items without QueryText never match non-blank text. Typing
        /// "ab" keeps an item with QueryText "Abc" and sets its HighlightText to "ab".
        /// </summary>
        private void ManualEntryInput_TextChanged(object sender, TextChangedEventArgs args)
        {
            displayedItems.ForEach(p => p.HighlightText = null);
            var query = args.NewTextValue?.ToLowerInvariant();
            // This query is lazy, so the ForEach and Replace below each evaluate it again over
            // originalItems.
            var resultItems = originalItems.Where(p => query.IsNullOrWhitespace() || p.QueryText?.ToLowerInvariant().Contains(query) == true);
            resultItems.ForEach(p => p.HighlightText = query);
            displayedItems.Replace(resultItems);
            var selectedItem = GetSelectedItem();

            // Blank text scrolls back to the selected item. With text and manual input on, the
            // selection is dropped once the text differs from its DisplayText. Without manual
            // input it stays even when filtered out.
            if (query.IsNullOrWhitespace())
            {
                if (selectedItem != null)
                {
                    SuggestionsListView.ScrollTo(selectedItem, ScrollToPosition.Start, true);
                }
            }
            else
            {
                if (allowManualInput)
                {
                    if (selectedItem != null && query != selectedItem.DisplayText) SetSelectedItem();
                }
            }

            UpdateActionButtonState();
        }

        /// <summary>
        /// Clearing the entry drops the selection, so the action state then depends on the options
        /// and the empty text.
        /// </summary>
        private void ManualEntryInput_Cleared(object sender, EventArgs args)
        {
            SetSelectedItem();
            UpdateActionButtonState();
        }


        private void ManualEntryInput_EmptySelection(object sender, EventArgs args)
        {
            if (!allowEmptySelection) return;
            // Closes with a null result, the same value the header action gives for an empty
            // choice.
            HideViewOnFullScreen(this, this, new AutoSuggestResultCommand(tag, null));
        }

        public override void UpdateSafeAreaPaddingForIos(Thickness safeAreaInsets)
        {
            base.UpdateSafeAreaPaddingForIos(safeAreaInsets);
            // Keeps the container's own top padding and applies only the left, right and bottom
            // safe-area insets.
            MainContainer.Padding = new Thickness(safeAreaInsets.Left, MainContainer.Padding.Top, safeAreaInsets.Right, safeAreaInsets.Bottom);
        }


        private void DisplayedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            Divider.IsVisible = displayedItems.Count > 0;
        }



        /// <summary>
        /// Enables the select action when the selected item is visible. With manual input, it is
        /// disabled only for blank text when empty selection is off. Otherwise it is disabled when
        /// empty selection is off or the selection is filtered out. For example, manual input off,
        /// empty selection on and no selection gives enabled, so select returns null.
        /// </summary>
        private void UpdateActionButtonState()
        {
            var selectedItem = GetSelectedItem();

            if (selectedItem != null && displayedItems.Contains(selectedItem))
            {
                ReplaceHeaderFlag(UIHeaderFlags.ActionStates, UIHeaderFlags.ActionEnabled);
                return;
            }

            if (allowManualInput)
            {
                if (!allowEmptySelection && ManualEntryInput.EntryText.IsNullOrWhitespace())
                {
                    ReplaceHeaderFlag(UIHeaderFlags.ActionEnabled, UIHeaderFlags.ActionDisabled);
                    return;
                }

                ReplaceHeaderFlag(UIHeaderFlags.ActionStates, UIHeaderFlags.ActionEnabled);
                return;
            }

            if (!allowEmptySelection || (selectedItem != null && !displayedItems.Contains(selectedItem)))
            {
                ReplaceHeaderFlag(UIHeaderFlags.ActionStates, UIHeaderFlags.ActionDisabled);
            }
            else
            {
                ReplaceHeaderFlag(UIHeaderFlags.ActionStates, UIHeaderFlags.ActionEnabled);
            }
        }


        /// <summary>
        /// Clearing every flag first keeps at most one item selected; calling it with no argument
        /// clears the selection.
        /// </summary>
        private void SetSelectedItem(AutoCompleteItemWithHighlight toSelect = null)
        {
            originalItems.ForEach(p => p.IsSelected = false);
            if (toSelect != null) toSelect.IsSelected = true;
        }

        /// <summary>
        /// Returns the first flagged item, or null when none is flagged, including after every item
        /// is filtered out.
        /// </summary>
        private AutoCompleteItemWithHighlight GetSelectedItem()
        {
            return originalItems.FirstOrDefault(p => p.IsSelected);
        }

        /// <summary>
        /// Removing handlers that are not attached has no effect, so this is safe to call before
        /// AttachEventHandlers.
        /// </summary>
        private void DetachEventHandlers()
        {
            ManualEntryInput.TextChanged -= ManualEntryInput_TextChanged;
            ManualEntryInput.EmptySelection -= ManualEntryInput_EmptySelection;
            ManualEntryInput.Cleared -= ManualEntryInput_Cleared;
            SuggestionsListView.ItemTapped -= SuggestionsListView_ItemTapped;
        }

        private void AttachEventHandlers()
        {
            ManualEntryInput.TextChanged += ManualEntryInput_TextChanged;
            ManualEntryInput.EmptySelection += ManualEntryInput_EmptySelection;
            ManualEntryInput.Cleared += ManualEntryInput_Cleared;
            SuggestionsListView.ItemTapped += SuggestionsListView_ItemTapped;
        }

        /// <summary>
        /// Copies the display text, query text and selection object from the given item and passes
        /// false as the base's last argument. It adds bindable highlight, icon and selection state
        /// that raise PropertyChanged.
        /// </summary>
        public class AutoCompleteItemWithHighlight : AutoCompleteItem, INotifyPropertyChanged
        {
            private string highlightText;

            private string icon;
            private Controls.IconFontType iconType;
            private Color iconColor;
            private bool isSelected;

            public AutoCompleteItemWithHighlight(AutoCompleteItem autoCompleteItem, ICommand quickSelectionCommand, string icon, Controls.IconFontType iconType, Color iconColor) :
                base(autoCompleteItem.DisplayText, autoCompleteItem.QueryText, autoCompleteItem.SelectionObject, false)
            {
                QuickSelectionCommand = quickSelectionCommand;

                // Items that do not use the default icon take the caller's icon and type;
                // default-icon items get a fixed glyph in the AwesomeSolid font.
                if (!autoCompleteItem.UseDefaultIcon)
                {
                    Icon = icon;
                    IconType = iconType;
                }
                else
                {
                    Icon = "\uF002";
                    IconType = Controls.IconFontType.AwesomeSolid;
                }

                IconColor = iconColor;
            }

            public ICommand QuickSelectionCommand { get; }

            public string HighlightText
            {
                get { return highlightText; }
                set
                {
                    // Each setter raises PropertyChanged only when the value actually changes, so
                    // re-setting the same highlight during filtering causes no rebinding.
                    if (value == highlightText) return;
                    highlightText = value;
                    OnPropertyChanged();
                }
            }
            public string Icon
            {
                get { return icon; }
                set
                {
                    if (value == icon) return;
                    icon = value;
                    OnPropertyChanged();
                }
            }
            public Controls.IconFontType IconType
            {
                get { return iconType; }
                set
                {
                    if (value == iconType) return;
                    iconType = value;
                    OnPropertyChanged();
                }
            }
            public Color IconColor
            {
                get { return iconColor; }
                set
                {
                    if (value == iconColor) return;
                    iconColor = value;
                    OnPropertyChanged();
                }
            }
            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    if (value == isSelected) return;
                    isSelected = value;
                    OnPropertyChanged();
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// CallerMemberName fills in the calling property's name, so setters call this without
            /// arguments.
            /// </summary>
            protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
