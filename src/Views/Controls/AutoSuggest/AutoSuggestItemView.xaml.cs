/*
 * Renders one auto-suggest row as a Xamarin.Forms control. Each bindable property's change
 * callback pushes its value into a child element from the markup: TextLabel, CaptionLabel,
 * DividerBoxView, AddonActionLabel or StickyIconLabel. Text and HighlightedText both rebuild
 * TextLabel's spans through ShowTextWithHighlight. Text and HideIfEmptyText together decide
 * whether the row is visible, and the row starts hidden. Each addon-action property re-runs one
 * toggle that shows the icon, attaches the tap handler and sets the margin, and Dispose detaches
 * that handler.
 */
using System;
using System.Windows.Input;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Controls.AutoSuggest
{
    public partial class AutoSuggestItemView : UIControlWithIcon, IDisposable
    {
        /// <summary>
        /// Each change re-decides the row's visibility and then rebuilds TextLabel's spans, so
        /// setting Text alone is enough to refresh the display.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                propertyName: nameof(Text),
                returnType: typeof(string),
                declaringType: typeof(AutoSuggestItemView),
                defaultValue: null,
                propertyChanged: TextPropertyChanged);

        /// <summary>
        /// The default is read from the app resources when the type is initialised. RSRApp.Instance
        /// and its "TextColor" entry must therefore exist before this class is first touched, or
        /// the dictionary lookup throws.
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(
                propertyName: nameof(TextColor),
                returnType: typeof(Color),
                declaringType: typeof(AutoSuggestItemView),
                defaultValue: (Color)RSRApp.Instance.Resources["TextColor"],
                propertyChanged: TextColorPropertyChanged);

        /// <summary>
        /// Only DividerBoxView's background colour changes, to the "BorderGrey" resource or
        /// transparent, and the box's visibility is left untouched.
        /// </summary>
        public static readonly BindableProperty DividerProperty =
            BindableProperty.Create(
                propertyName: nameof(Divider),
                returnType: typeof(bool),
                declaringType: typeof(AutoSuggestItemView),
                defaultValue: false,
                propertyChanged: DividerPropertyChanged);

        /// <summary>
        /// Every change rebuilds the spans, just as a Text change does, so the two can be set in
        /// either order.
        /// </summary>
        public static readonly BindableProperty HighlightedTextProperty =
            BindableProperty.Create(
                propertyName: nameof(HighlightedText),
                returnType: typeof(string),
                declaringType: typeof(AutoSuggestItemView),
                defaultValue: null,
                propertyChanged: HighlightedTextPropertyChanged);

        /// <summary>
        /// Holds the addon icon's glyph text. Whether this is blank decides if the addon action is
        /// shown and tappable at all.
        /// </summary>
        public static readonly BindableProperty AddonActionIconProperty =
            BindableProperty.Create(
                propertyName: nameof(AddonActionIcon),
                returnType: typeof(string),
                declaringType: typeof(AutoSuggestItemView),
                defaultValue: null,
                propertyChanged: AddonActionIconPropertyChanged);

        /// <summary>
        /// The default Material is not pushed through the callback, because Xamarin.Forms raises
        /// propertyChanged only on an actual change.
        /// </summary>
        public static readonly BindableProperty AddonActionIconTypeProperty =
            BindableProperty.Create(
                propertyName: nameof(AddonActionIconType),
                returnType: typeof(IconFontType),
                declaringType: typeof(AutoSuggestItemView),
                defaultValue: IconFontType.Material,
                propertyChanged: AddonActionIconTypePropertyChanged);

        public static readonly BindableProperty AddonActionIconColorProperty =
            BindableProperty.Create(
                propertyName: nameof(AddonActionIconColor),
                returnType: typeof(Color),
                declaringType: typeof(AutoSuggestItemView),
                defaultValue: null,
                propertyChanged: AddonActionIconColorPropertyChanged);

        /// <summary>
        /// Changing the command also re-runs the toggle. The tap handler reads the current command
        /// when it fires, so a swapped command takes effect without re-attaching.
        /// </summary>
        public static readonly BindableProperty AddonActionCommandProperty =
            BindableProperty.Create(
                propertyName: nameof(AddonActionCommand),
                returnType: typeof(ICommand),
                declaringType: typeof(AutoSuggestItemView),
                defaultValue: null,
                propertyChanged: AddonActionCommandPropertyChanged);

        /// <summary>
        /// This has no change callback because the parameter is read only at tap time in
        /// AddonAction_Tapped.
        /// </summary>
        public static readonly BindableProperty AddonActionCommandParameterProperty =
            BindableProperty.Create(
                propertyName: nameof(AddonActionCommandParameter),
                returnType: typeof(object),
                declaringType: typeof(AutoSuggestItemView),
                defaultValue: null);

        /// <summary>
        /// The callback runs only when the value changes, so TextLabel keeps the mode from its
        /// markup until this is set to something other than WordWrap.
        /// </summary>
        public static readonly BindableProperty LineBreakModeProperty =
            BindableProperty.Create(
                propertyName: nameof(LineBreakMode),
                returnType: typeof(LineBreakMode),
                declaringType: typeof(AutoSuggestItemView),
                defaultValue: LineBreakMode.WordWrap,
                propertyChanged: LineBreakModePropertyChanged);

        /// <summary>
        /// Drives CaptionLabel. A blank value hides the caption, and anything else shows it with
        /// this text.
        /// </summary>
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(
                propertyName: nameof(Label),
                returnType: typeof(string),
                declaringType: typeof(AutoSuggestItemView),
                defaultValue: null,
                propertyChanged: LabelPropertyChanged);

        /// <summary>
        /// Defaults to true, which matches the constructor hiding the row. Setting it to false
        /// makes the row visible even with blank Text.
        /// </summary>
        public static readonly BindableProperty HideIfEmptyTextProperty =
            BindableProperty.Create(
                propertyName: nameof(HideIfEmptyText),
                returnType: typeof(bool),
                declaringType: typeof(AutoSuggestItemView),
                defaultValue: true,
                propertyChanged: HideIfEmptyTextPropertyChanged);

        /// <summary>
        /// Sticky icon glyph. StickyIconLabel is visible only while this is non-blank, as checked
        /// by ToggleStickyIconVisiblity.
        /// </summary>
        public static readonly BindableProperty StickyIconProperty =
            BindableProperty.Create(
                propertyName: nameof(StickyIcon),
                returnType: typeof(string),
                declaringType: typeof(AutoSuggestItemView),
                defaultValue: null,
                propertyChanged: StickyIconPropertyChanged);

        /// <summary>
        /// As with AddonActionIconType, the Material default is not applied through the callback
        /// unless the value actually changes.
        /// </summary>
        public static readonly BindableProperty StickyIconTypeProperty =
            BindableProperty.Create(
                propertyName: nameof(StickyIconType),
                returnType: typeof(IconFontType),
                declaringType: typeof(AutoSuggestItemView),
                defaultValue: IconFontType.Material,
                propertyChanged: StickyIconTypePropertyChanged);

        /// <summary>
        /// Sets StickyIconLabel's colour directly and then re-checks visibility, which depends only
        /// on the glyph.
        /// </summary>
        public static readonly BindableProperty StickyIconColorProperty =
            BindableProperty.Create(
                propertyName: nameof(StickyIconColor),
                returnType: typeof(Color),
                declaringType: typeof(AutoSuggestItemView),
                defaultValue: null,
                propertyChanged: StickyIconColorPropertyChanged);

        /// <summary>
        /// Values are numbered in order, so None is 0, General 1, Email 2, Phone 3 and Address 4.
        /// </summary>
        public enum Type
        {
            None = 0,
            General,
            Email,
            Phone,
            Address
        }

        /// <summary>
        /// Supplies the UIControlWithIcon base with the IconLabel declared in this control's
        /// markup.
        /// </summary>
        protected override Label IconLabelControl => IconLabel;

        protected virtual Label TextLabelControl => TextLabel;

        public string Text
        {
            get { return (string)base.GetValue(TextProperty); }
            set { base.SetValue(TextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)base.GetValue(TextColorProperty); }
            set { base.SetValue(TextColorProperty, value); }
        }

        public bool Divider
        {
            get { return (bool)base.GetValue(DividerProperty); }
            set { base.SetValue(DividerProperty, value); }
        }

        public string HighlightedText
        {
            get { return (string)base.GetValue(HighlightedTextProperty); }
            set { base.SetValue(HighlightedTextProperty, value); }
        }

        public string AddonActionIcon
        {
            get { return (string)base.GetValue(AddonActionIconProperty); }
            set { base.SetValue(AddonActionIconProperty, value); }
        }

        public IconFontType AddonActionIconType
        {
            get { return (IconFontType)base.GetValue(AddonActionIconTypeProperty); }
            set { base.SetValue(AddonActionIconTypeProperty, value); }
        }

        public Color AddonActionIconColor
        {
            get { return (Color)base.GetValue(AddonActionIconColorProperty); }
            set { base.SetValue(AddonActionIconColorProperty, value); }
        }

        public ICommand AddonActionCommand
        {
            get { return (ICommand)base.GetValue(AddonActionCommandProperty); }
            set { base.SetValue(AddonActionCommandProperty, value); }
        }

        public object AddonActionCommandParameter
        {
            get { return base.GetValue(AddonActionCommandParameterProperty); }
            set { base.SetValue(AddonActionCommandParameterProperty, value); }
        }

        public LineBreakMode LineBreakMode
        {
            get { return (LineBreakMode)base.GetValue(LineBreakModeProperty); }
            set { base.SetValue(LineBreakModeProperty, value); }
        }

        public string Label
        {
            get { return (string)base.GetValue(LabelProperty); }
            set { base.SetValue(LabelProperty, value); }
        }

        public bool HideIfEmptyText
        {
            get { return (bool)base.GetValue(HideIfEmptyTextProperty); }
            set { base.SetValue(HideIfEmptyTextProperty, value); }
        }

        public string StickyIcon
        {
            get { return (string)base.GetValue(StickyIconProperty); }
            set { base.SetValue(StickyIconProperty, value); }
        }

        public IconFontType StickyIconType
        {
            get { return (IconFontType)base.GetValue(StickyIconTypeProperty); }
            set { base.SetValue(StickyIconTypeProperty, value); }
        }

        public Color StickyIconColor
        {
            get { return (Color)base.GetValue(StickyIconColorProperty); }
            set { base.SetValue(StickyIconColorProperty, value); }
        }

        /// <summary>
        /// The row is hidden until a Text change sets non-blank text, or until HideIfEmptyText is
        /// changed. Default property values do not fire their callbacks, so nothing else would hide
        /// it at construction.
        /// </summary>
        public AutoSuggestItemView()
        {
            InitializeComponent();

            IsVisible = false;
        }

        /// <summary>
        /// Visibility is settled before the spans are rebuilt, and the rebuild runs on every
        /// change, including to blank text.
        /// </summary>
        private static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var autoSuggestItemView = (AutoSuggestItemView)bindable;

            // Non-blank text always shows the row. Empty or whitespace text hides it only while
            // HideIfEmptyText is true, and the spans are rebuilt from the blank text in that case.
            if (newValue is string text && !text.IsNullOrWhitespace())
            {
                autoSuggestItemView.IsVisible = true;
            }
            else
            {
                autoSuggestItemView.IsVisible = !autoSuggestItemView.HideIfEmptyText;
            }

            autoSuggestItemView.ShowTextWithHighlight();
        }

        /// <summary>
        /// Only spans that still carry the old colour are recoloured, so highlighted spans in the
        /// primary colour keep their emphasis. For example, going from black to grey turns the
        /// regular black spans grey and leaves a primary-coloured span alone. A highlighted span
        /// would also change if the primary colour equalled the old text colour.
        /// </summary>
        private static void TextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var autoSuggestItemView = (AutoSuggestItemView) bindable;
            var oldColor = (Color)oldValue;
            var newColor = (Color)newValue;

            // If no formatted text or no spans exist yet, there is nothing to recolour. The next
            // rebuild reads TextColor directly anyway.
            if (autoSuggestItemView.TextLabel.FormattedText?.Spans?.Count > 0)
            {
                autoSuggestItemView.TextLabel.FormattedText.Spans.ForEach(p =>
                {
                    p.TextColor = p.TextColor == oldColor ? newColor : p.TextColor;
                });
            }
        }

        private static void DividerPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var autoSuggestItemView = (AutoSuggestItemView)bindable;

            if ((bool)newValue)
            {
                autoSuggestItemView.DividerBoxView.BackgroundColor = (Color)RSRApp.Instance.Resources["BorderGrey"];
            }
            else
            {
                autoSuggestItemView.DividerBoxView.BackgroundColor = Color.Transparent;
            }
        }

        /// <summary>
        /// Rebuilds the spans, switching between the single-span and split paths of
        /// ShowTextWithHighlight depending on whether the new value is blank.
        /// </summary>
        private static void HighlightedTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var autoSuggestItemView = (AutoSuggestItemView)bindable;

            autoSuggestItemView.ShowTextWithHighlight();
        }

        /// <summary>
        /// Stores the glyph in AddonActionLabel and then re-evaluates visibility, margin and the
        /// tap handler from the new glyph.
        /// </summary>
        private static void AddonActionIconPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var autoSuggestItemView = (AutoSuggestItemView)bindable;

            autoSuggestItemView.AddonActionLabel.Text = newValue as string;
            autoSuggestItemView.ToggleAddonActionVisiblity();
        }

        private static void AddonActionIconTypePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var autoSuggestItemView = (AutoSuggestItemView)bindable;
            var fontType = (IconFontType)newValue;

            // ApplyFontAndRelated is an extension from the Services or Extensions namespace; after
            // it runs, the toggle re-runs as for the other addon properties.
            autoSuggestItemView.AddonActionLabel.ApplyFontAndRelated(fontType);
            autoSuggestItemView.ToggleAddonActionVisiblity();
        }

        private static void AddonActionIconColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var autoSuggestItemView = (AutoSuggestItemView)bindable;

            // The colour is written straight to AddonActionLabel. The toggle call afterwards
            // re-applies the glyph-based visibility and handler state.
            autoSuggestItemView.AddonActionLabel.TextColor = (Color)newValue;
            autoSuggestItemView.ToggleAddonActionVisiblity();
        }

        private static void AddonActionCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var autoSuggestItemView = (AutoSuggestItemView)bindable;

            autoSuggestItemView.ToggleAddonActionVisiblity();
        }

        private static void LineBreakModePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var autoSuggestItemView = (AutoSuggestItemView)bindable;

            autoSuggestItemView.TextLabel.LineBreakMode = (LineBreakMode)newValue;
        }

        /// <summary>
        /// text is null when the new value is not a string, and that case goes through the same
        /// blank check that hides the caption.
        /// </summary>
        private static void LabelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var autoSuggestItemView = (AutoSuggestItemView)bindable;

            var text = newValue as string;
            if (text.IsNullOrWhitespace())
            {
                autoSuggestItemView.CaptionLabel.IsVisible = false;
            }
            else
            {
                autoSuggestItemView.CaptionLabel.IsVisible = true;
                autoSuggestItemView.CaptionLabel.Text = text;
            }
        }

        /// <summary>
        /// Hides the row only when the new value is true and the current Text is blank. Every other
        /// combination shows it, so turning the flag off always reveals the row.
        /// </summary>
        private static void HideIfEmptyTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var autoSuggestItemView = (AutoSuggestItemView)bindable;

            if ((bool)newValue && autoSuggestItemView.Text.IsNullOrWhitespace())
            {
                autoSuggestItemView.IsVisible = false;
            }
            else
            {
                autoSuggestItemView.IsVisible = true;
            }
        }

        private static void StickyIconPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var autoSuggestItemView = (AutoSuggestItemView)bindable;

            // Like the addon glyph, the sticky glyph is copied to its label before visibility is
            // re-checked.
            autoSuggestItemView.StickyIconLabel.Text = newValue as string;
            autoSuggestItemView.ToggleStickyIconVisiblity();
        }

        private static void StickyIconTypePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var autoSuggestItemView = (AutoSuggestItemView)bindable;
            var fontType = (IconFontType)newValue;

            autoSuggestItemView.StickyIconLabel.ApplyFontAndRelated(fontType);
            autoSuggestItemView.ToggleStickyIconVisiblity();
        }

        private static void StickyIconColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var autoSuggestItemView = (AutoSuggestItemView)bindable;

            autoSuggestItemView.StickyIconLabel.TextColor = (Color)newValue;
            autoSuggestItemView.ToggleStickyIconVisiblity();
        }

        /// <summary>
        /// Builds TextLabel.FormattedText from Text, HighlightedText and TextColor, replacing the
        /// whole formatted string on each call rather than editing existing spans.
        /// </summary>
        private void ShowTextWithHighlight()
        {
            // Without a highlight, the result is one regular-weight span holding the entire Text
            // in TextColor.
            if (HighlightedText.IsNullOrWhitespace())
            {
                var span = new Span()
                {
                    Text = Text,
                    FontFamily = "OpenSansRegular"
                };
                span.TextColor = TextColor;
                var formattedString = new FormattedString();
                formattedString.Spans.Add(span);
                TextLabel.FormattedText = formattedString;
            }
            else
            {
                // The search text is lowercased once, and each piece is lowercased before the
                // comparison, so matching ignores case. For Text "Main Street" and HighlightedText
                // "main", a piece "Main" compares as "main" and is drawn bold in the primary
                // colour, while " Street" stays regular in TextColor.
                var highlightedSearchText = HighlightedText.ToLowerInvariant();
                var formattedString = new FormattedString();
                // When Text is null, the null-conditional skips the split and TextLabel receives
                // an empty formatted string.
                Text?.SplitAndKeepDelimeter(highlightedSearchText).ForEach(spanText =>
                {
                    var span = new Span()
                    {
                        Text = spanText
                    };

                    // A piece is emphasised only if it equals the whole search text. Pieces that
                    // merely contain it stay regular.
                    if (spanText.ToLowerInvariant() == highlightedSearchText)
                    {
                        span.TextColor = RSRApp.Instance.GetAppPrimaryColor();
                        span.FontFamily = "OpenSansBold";
                    }
                    else
                    {
                        span.TextColor = TextColor;
                        span.FontFamily = "OpenSansRegular";
                    }

                    formattedString.Spans.Add(span);
                });
                // TextLabel's plain Text is cleared before the new formatted string is assigned.
                TextLabel.Text = string.Empty;
                TextLabel.FormattedText = formattedString;
            }
        }

        /// <summary>
        /// Visibility depends only on the glyph. The type and colour callbacks call this just to
        /// re-apply that same rule.
        /// </summary>
        private void ToggleStickyIconVisiblity()
        {
            StickyIconLabel.IsVisible = !StickyIcon.IsNullOrWhitespace();
        }

        /// <summary>
        /// Only the glyph decides which branch runs. An icon with no command is shown and tappable,
        /// but the tap then does nothing because the command is null.
        /// </summary>
        private void ToggleAddonActionVisiblity()
        {
            if (AddonActionIcon.IsNullOrWhitespace())
            {
                UpdateWithoutAddonAction();
            }
            else
            {
                UpdateWithAddonAction();
            }
        }

        private void UpdateWithAddonAction()
        {
            // With the addon icon shown, the row's margin drops to zero on all sides.
            Margin = new Thickness(0);
            AddonActionLabel.AddTappedEventHandler(AddonAction_Tapped);
            AddonActionLabel.IsVisible = true;
        }

        private void UpdateWithoutAddonAction()
        {
            // Without the addon icon, the row keeps 16 units of right margin and the tap handler
            // is detached before the label is hidden.
            Margin = new Thickness(0, 0, 16, 0);
            AddonActionLabel.RemoveTappedEventHandler(AddonAction_Tapped);
            AddonActionLabel.IsVisible = false;
        }

        private void AddonAction_Tapped(object sender, EventArgs e)
        {
            // Runs Execute with the current parameter without consulting CanExecute. A null
            // command makes the tap a no-op.
            AddonActionCommand?.Execute(AddonActionCommandParameter);
        }

        public void Dispose()
        {
            // Detaches only the addon tap handler and leaves the bindable property values as they
            // are.
            AddonActionLabel.RemoveTappedEventHandler(AddonAction_Tapped);
        }
    }
}
