/*
 * Displays a text value as a row with an icon, optional caption, sub-text, tooltip, dividers, a
 * trailing action icon and a tappable data action. Each bindable property has a static change
 * callback that pushes the new value into the named child views from the XAML. Callbacks that
 * affect the main text all call ShowTextWithHighlight, which rebuilds every span of TextLabel from
 * the current Text, HighlightedText, SubText and sticky-icon values. The control starts hidden and
 * only becomes visible through TextPropertyChanged or HideIfEmptyTextPropertyChanged. Taps on the
 * icon either toggle the tooltip or run the same data action as tapping the text, depending on
 * IconTapBehavior.
 */
using System;
using System.Windows.Input;
using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IconWithTextDisplayBlock : UIControlWithIcon, IDisposable
    {
        /// <summary>
        /// Hands the base class the XAML icon label, so icon handling done in UIControlWithIcon
        /// acts on this control's IconLabel.
        /// </summary>
        protected override Label IconLabelControl => IconLabel;
        /// <summary>
        /// Virtual so a derived control can point the text-related logic at a different label.
        /// </summary>
        protected virtual Label TextLabelControl => TextLabel;

        #region Bindable Properties

        /// <summary>
        /// Every property here defaults to TwoWay binding, so a bound view model also receives
        /// values the control writes back through these setters.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                nameof(Text),
                typeof(string),
                typeof(IconWithTextDisplayBlock),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: TextPropertyChanged);

        /// <summary>
        /// The default is read from the app resources when the type is first initialized, so
        /// RSRApp.Instance and a "TextColor" resource of type Color must exist before this control
        /// is first used, or the cast or lookup throws.
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(
                nameof(TextColor),
                typeof(Color),
                typeof(IconWithTextDisplayBlock),
                defaultValue: (Color)RSRApp.Instance.Resources["TextColor"],
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: TextColorPropertyChanged);

        /// <summary>
        /// A non-blank sub-text also shrinks the main text and changes its margins; see
        /// SubTextPropertyChanged.
        /// </summary>
        public static readonly BindableProperty SubTextProperty =
            BindableProperty.Create(
                nameof(SubText),
                typeof(string),
                typeof(IconWithTextDisplayBlock),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: SubTextPropertyChanged);

        public static readonly BindableProperty SubTextColorProperty =
            BindableProperty.Create(
                nameof(SubTextColor),
                typeof(Color),
                typeof(IconWithTextDisplayBlock),
                defaultValue: (Color)RSRApp.Instance.Resources["TextColor"],
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: SubTextColorPropertyChanged);

        /// <summary>
        /// Both divider flags default to false, so their callbacks run only when a binding or
        /// setter turns a divider on or changes it afterwards.
        /// </summary>
        public static readonly BindableProperty DividerTopProperty =
            BindableProperty.Create(
                nameof(DividerTop),
                typeof(bool),
                typeof(IconWithTextDisplayBlock),
                defaultValue: false,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: DividerTopPropertyChanged);

        public static readonly BindableProperty DividerBottomProperty =
            BindableProperty.Create(
                nameof(DividerBottom),
                typeof(bool),
                typeof(IconWithTextDisplayBlock),
                defaultValue: false,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: DividerBottomPropertyChanged);


        /// <summary>
        /// Inside this class, Type names the nested enum below, not System.Type, so typeof(Type)
        /// registers the enum and Type.General is its member.
        /// </summary>
        public static readonly BindableProperty DataTypeProperty =
            BindableProperty.Create(
                nameof(DataType),
                typeof(Type),
                typeof(IconWithTextDisplayBlock),
                defaultValue: Type.General,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: DataTypePropertyChanged);

        /// <summary>
        /// Matched case-insensitively against Text; matching parts are drawn bold in the app
        /// primary color.
        /// </summary>
        public static readonly BindableProperty HighlightedTextProperty =
            BindableProperty.Create(
                nameof(HighlightedText),
                typeof(string),
                typeof(IconWithTextDisplayBlock),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: HighlightedTextPropertyChanged);

        /// <summary>
        /// The action icon is shown only when this string is non-blank; changing the icon's type,
        /// color or command re-runs the same visibility check.
        /// </summary>
        public static readonly BindableProperty AddonActionIconProperty =
            BindableProperty.Create(
                nameof(AddonActionIcon),
                typeof(string),
                typeof(IconWithTextDisplayBlock),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: AddonActionIconPropertyChanged);

        public static readonly BindableProperty AddonActionIconTypeProperty =
            BindableProperty.Create(
                nameof(AddonActionIconType),
                typeof(IconFontType),
                typeof(IconWithTextDisplayBlock),
                defaultValue: IconFontType.Material,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: AddonActionIconTypePropertyChanged);

        public static readonly BindableProperty AddonActionIconColorProperty =
            BindableProperty.Create(
                nameof(AddonActionIconColor),
                typeof(Color),
                typeof(IconWithTextDisplayBlock),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: AddonActionIconColorPropertyChanged);

        /// <summary>
        /// Read only when the action icon is tapped, so swapping the command takes effect on the
        /// next tap without re-wiring anything.
        /// </summary>
        public static readonly BindableProperty AddonActionCommandProperty =
            BindableProperty.Create(
                nameof(AddonActionCommand),
                typeof(ICommand),
                typeof(IconWithTextDisplayBlock),
                defaultValue: default(ICommand),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: AddonActionCommandPropertyChanged);

        public static readonly BindableProperty AddonActionCommandParameterProperty =
            BindableProperty.Create(
                nameof(AddonActionCommandParameter),
                typeof(object),
                typeof(IconWithTextDisplayBlock),
                defaultValue: default(object),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: null);

        /// <summary>
        /// Applied to TextLabel only; the sub-text and caption labels keep their own line-break
        /// settings.
        /// </summary>
        public static readonly BindableProperty LineBreakModeProperty =
            BindableProperty.Create(
                nameof(LineBreakMode),
                typeof(LineBreakMode),
                typeof(IconWithTextDisplayBlock),
                defaultValue: LineBreakMode.WordWrap,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: LineBreakModePropertyChanged);

        /// <summary>
        /// Feeds CaptionLabel, which is hidden whenever this value is blank.
        /// </summary>
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(
                nameof(Label),
                typeof(string),
                typeof(IconWithTextDisplayBlock),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: LabelPropertyChanged);

        /// <summary>
        /// Defaults to true, so assigning true again raises no change callback; only switching to
        /// false makes a blank control visible.
        /// </summary>
        public static readonly BindableProperty HideIfEmptyTextProperty =
            BindableProperty.Create(
                nameof(HideIfEmptyText),
                typeof(bool),
                typeof(IconWithTextDisplayBlock),
                defaultValue: true,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: HideIfEmptyTextPropertyChanged);

        /// <summary>
        /// Shown in TooltipContainer when the icon is tapped under the ShowTooltip behavior; a
        /// blank tooltip makes those taps do nothing.
        /// </summary>
        public static readonly BindableProperty TooltipTextProperty =
            BindableProperty.Create(
                nameof(TooltipText),
                typeof(string),
                typeof(IconWithTextDisplayBlock),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: TooltipTextPropertyChanged);

        /// <summary>
        /// Appended after the text as its own span, so it follows the last word of Text rather than
        /// sitting in a separate view.
        /// </summary>
        public static readonly BindableProperty StickyIconProperty =
            BindableProperty.Create(
                nameof(StickyIcon),
                typeof(string),
                typeof(IconWithTextDisplayBlock),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: StickyIconPropertyChanged);

        public static readonly BindableProperty StickyIconTypeProperty =
            BindableProperty.Create(
                nameof(StickyIconType),
                typeof(IconFontType),
                typeof(IconWithTextDisplayBlock),
                defaultValue: IconFontType.Material,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: StickyIconTypePropertyChanged);

        public static readonly BindableProperty StickyIconColorProperty =
            BindableProperty.Create(
                nameof(StickyIconColor),
                typeof(Color),
                typeof(IconWithTextDisplayBlock),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: StickyIconColorPropertyChanged);

        /// <summary>
        /// Like the other command and parameter properties with no callback, this is read at tap
        /// time in Data_Tapped.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create(
                nameof(TappedCommand),
                typeof(ICommand),
                typeof(IconWithTextDisplayBlock),
                defaultValue: default(ICommand),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: null);

        public static readonly BindableProperty TappedCommandParameterProperty =
            BindableProperty.Create(
                nameof(TappedCommandParameter),
                typeof(object),
                typeof(IconWithTextDisplayBlock),
                defaultValue: default(object),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: null);

        /// <summary>
        /// Decides whether an icon tap toggles the tooltip or acts as a data tap; the default is
        /// the tooltip.
        /// </summary>
        public static readonly BindableProperty IconTapBehaviorProperty =
            BindableProperty.Create(
                nameof(IconTapBehavior),
                typeof(IconTapBehavior),
                typeof(IconWithTextDisplayBlock),
                defaultValue: IconTapBehavior.ShowTooltip,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: null);

        /// <summary>
        /// When set, an Address tap opens the map at these coordinates instead of searching for
        /// Text.
        /// </summary>
        public static readonly BindableProperty LocationProperty =
            BindableProperty.Create(
                nameof(Location),
                typeof(Location),
                typeof(IconWithTextDisplayBlock),
                defaultValue: default(Location),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: null);

        #endregion

        #region Public Properties

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public string SubText
        {
            get => (string)GetValue(SubTextProperty);
            set => SetValue(SubTextProperty, value);
        }

        public Color SubTextColor
        {
            get => (Color)GetValue(SubTextColorProperty);
            set => SetValue(SubTextColorProperty, value);
        }

        public bool DividerTop
        {
            get => (bool)GetValue(DividerTopProperty);
            set => SetValue(DividerTopProperty, value);
        }

        public bool DividerBottom
        {
            get => (bool)GetValue(DividerBottomProperty);
            set => SetValue(DividerBottomProperty, value);
        }

        public Type DataType
        {
            get => (Type)GetValue(DataTypeProperty);
            set => SetValue(DataTypeProperty, value);
        }

        public string HighlightedText
        {
            get => (string)GetValue(HighlightedTextProperty);
            set => SetValue(HighlightedTextProperty, value);
        }

        public string AddonActionIcon
        {
            get => (string)GetValue(AddonActionIconProperty);
            set => SetValue(AddonActionIconProperty, value);
        }

        public IconFontType AddonActionIconType
        {
            get => (IconFontType)GetValue(AddonActionIconTypeProperty);
            set => SetValue(AddonActionIconTypeProperty, value);
        }

        public Color AddonActionIconColor
        {
            get => (Color)GetValue(AddonActionIconColorProperty);
            set => SetValue(AddonActionIconColorProperty, value);
        }

        public ICommand AddonActionCommand
        {
            get => (ICommand)GetValue(AddonActionCommandProperty);
            set => SetValue(AddonActionCommandProperty, value);
        }

        public object AddonActionCommandParameter
        {
            get => GetValue(AddonActionCommandParameterProperty);
            set => SetValue(AddonActionCommandParameterProperty, value);
        }

        public LineBreakMode LineBreakMode
        {
            get => (LineBreakMode)GetValue(LineBreakModeProperty);
            set => SetValue(LineBreakModeProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public bool HideIfEmptyText
        {
            get => (bool)GetValue(HideIfEmptyTextProperty);
            set => SetValue(HideIfEmptyTextProperty, value);
        }

        public string TooltipText
        {
            get => (string)GetValue(TooltipTextProperty);
            set => SetValue(TooltipTextProperty, value);
        }

        public string StickyIcon
        {
            get => (string)GetValue(StickyIconProperty);
            set => SetValue(StickyIconProperty, value);
        }

        public IconFontType StickyIconType
        {
            get => (IconFontType)GetValue(StickyIconTypeProperty);
            set => SetValue(StickyIconTypeProperty, value);
        }

        public Color StickyIconColor
        {
            get => (Color)GetValue(StickyIconColorProperty);
            set => SetValue(StickyIconColorProperty, value);
        }

        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        public object TappedCommandParameter
        {
            get => GetValue(TappedCommandParameterProperty);
            set => SetValue(TappedCommandParameterProperty, value);
        }

        public IconTapBehavior IconTapBehavior
        {
            get => (IconTapBehavior)GetValue(IconTapBehaviorProperty);
            set => SetValue(IconTapBehaviorProperty, value);
        }

        public Location Location
        {
            get => (Location)GetValue(LocationProperty);
            set => SetValue(LocationProperty, value);
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised after any external app action for the data type has completed, and before
        /// TappedCommand runs.
        /// </summary>
        public event TappedEventHandler DataTapped;
        public delegate void TappedEventHandler(object sender, EventArgs e);

        #endregion

        /// <summary>
        /// Only Email, Phone and Address trigger an external app in Data_Tapped; None and General
        /// just raise the event and command.
        /// </summary>
        public enum Type { None, General, Email, Phone, Address }

        public IconWithTextDisplayBlock()
        {
            InitializeComponent();

            // Starts hidden; it becomes visible when Text changes to a non-blank value or
            // HideIfEmptyText is switched to false.
            IsVisible = false;
        }

        /// <summary>
        /// When Text is blank, the spans are rebuilt without text and visibility follows
        /// HideIfEmptyText.
        /// </summary>
        private static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;
            var newText = newValue as string;

            // The null test is kept separate from IsNullOrWhitespace, so a non-string value falls
            // into the hidden-if-empty branch.
            if (newText != null && !newText.IsNullOrWhitespace())
            {
                control.IsVisible = true;
            }
            else
            {
                // Blank text hides the control only while HideIfEmptyText is true; with it false
                // the row stays visible with empty text.
                control.IsVisible = !control.HideIfEmptyText;
            }

            // Runs after the visibility change, so the spans always reflect the new Text even when
            // the control has just been hidden.
            control.ShowTextWithHighlight();
        }

        private static void TextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;
            var oldColor = (Color)oldValue;
            var newColor = (Color)newValue;

            // Recolors the existing spans in place instead of rebuilding them; with no formatted
            // text yet there is nothing to update.
            if (control.TextLabel.FormattedText?.Spans?.Count > 0)
            {
                control.TextLabel.FormattedText.Spans.ForEach(p =>
                {
                    // Only spans still painted in the old text color change, so highlighted spans
                    // in the primary color and a sticky icon in another color keep theirs; for
                    // example, going from black to gray turns the plain black spans gray and
                    // leaves a primary-colored match as it was.
                    p.TextColor = p.TextColor == oldColor ? newColor : p.TextColor;
                }
                );
            }
        }

        private static void SubTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;
            var newText = newValue as string;

            if (newText != null && !newText.IsNullOrWhitespace())
            {
                // Spans built by ShowTextWithHighlight set their own font size from the same
                // SubText test, so they are rebuilt below whenever SubText changes.
                control.TextLabel.FontSize = (double)Xamarin.Forms.Application.Current.Resources["SmallFontText"];
                // With sub-text present, the main text gets 10 above and 18 below, and the
                // sub-text's -14 top margin below pulls it up into that bottom gap under the main
                // text.
                control.TextLabel.Margin = new Thickness(0, 10, 0, 18);
                control.SubTextLabel.IsVisible = true;
                control.SubTextLabel.Text = newText;
                control.SubTextLabel.FontSize = (double)Xamarin.Forms.Application.Current.Resources["ExtraSmallFontText"];
                control.SubTextLabel.Margin = new Thickness(0, -14, 0, 10);
            }
            else
            {
                // Only hides the sub-text label; its previous text stays on the hidden label until
                // a non-blank SubText replaces it.
                control.SubTextLabel.IsVisible = false;
                control.TextLabel.FontSize = (double)Xamarin.Forms.Application.Current.Resources["MediumFontText"];
                control.TextLabel.Margin = new Thickness(0, 16, 0, 16);
            }

            control.ShowTextWithHighlight();
        }

        private static void SubTextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;
            var oldColor = (Color)oldValue;
            var newColor = (Color)newValue;

            // Sets the label directly; unlike TextColor there are no spans to recolor for the
            // sub-text.
            control.SubTextLabel.TextColor = newColor;
        }

        private static void DividerTopPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;
            var newBool = newValue as bool?;

            // A value that is not a bool leaves the nullable empty, which is treated as false and
            // hides the divider.
            control.DividerTopBoxView.IsVisible = newBool.HasValue ? newBool.Value : false;
        }

        private static void DividerBottomPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;
            var newBool = newValue as bool?;

            control.DividerBottomBoxView.IsVisible = newBool.HasValue ? newBool.Value : false;
        }

        private static void DataTypePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;
        }

        private static void HighlightedTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;

            control.ShowTextWithHighlight();
        }

        private static void AddonActionIconPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;

            // A null or non-string value clears the icon glyph, and the visibility check below
            // then hides the action.
            control.AddonActionLabel.Text = newValue as string;

            // Visibility, tap wiring and the control's right margin are all recalculated from
            // AddonActionIcon on each call.
            control.ToggleAddonActionVisiblity();
        }

        private static void AddonActionIconTypePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;
            var newIconType = (IconFontType)newValue;

            // Fonts are switched on the existing label, so a glyph set before the type change is
            // redrawn in the new icon font.
            control.AddonActionLabel.ApplyFontAndRelated(newIconType);
            control.ToggleAddonActionVisiblity();
        }

        private static void AddonActionIconColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;

            // Changing only the color still re-runs the visibility check, which re-applies the
            // margin and tap wiring for the current icon.
            control.AddonActionLabel.TextColor = (Color)newValue;

            control.ToggleAddonActionVisiblity();
        }

        private static void AddonActionCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;

            // The command itself is not stored here; AddonAction_Tapped reads the current property
            // value on each tap.
            control.ToggleAddonActionVisiblity();
        }

        private static void LineBreakModePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;
            var newLineBreakMode = (LineBreakMode)newValue;

            // Set directly on the label; the spans built by ShowTextWithHighlight do not carry a
            // line-break mode, so this label setting governs how all of them wrap.
            control.TextLabel.LineBreakMode = newLineBreakMode;
        }

        private static void LabelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;
            var newText = newValue as string;

            // Blank or null text hides the caption but leaves its previous text on the label.
            if (newText.IsNullOrWhitespace())
            {
                control.CaptionLabel.IsVisible = false;
            }
            else
            {
                control.CaptionLabel.IsVisible = true;
                control.CaptionLabel.Text = newText;
            }
        }

        private static void HideIfEmptyTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;
            var newIfEmpty = (bool)newValue;

            // Mirrors TextPropertyChanged from the other side: here the flag changed, so the
            // current Text decides visibility.
            if (newIfEmpty && control.Text.IsNullOrWhitespace())
            {
                control.IsVisible = false;
            }
            else
            {
                // Turning the flag off always shows the control, even with blank text.
                control.IsVisible = true;
            }
        }

        private static void TooltipTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;

            // Updating the text does not open or close the tooltip; that only happens on an icon
            // tap.
            control.TooltipLabel.Text = newValue as string;
        }

        private static void StickyIconPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;

            // The sticky icon is part of TextLabel's formatted text, so any change to its glyph,
            // type or color rebuilds all spans.
            control.ShowTextWithHighlight();
        }

        private static void StickyIconTypePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;

            control.ShowTextWithHighlight();
        }

        private static void StickyIconColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (IconWithTextDisplayBlock)bindable;

            control.ShowTextWithHighlight();
        }

        private void TooltipToggle_Tapped(object sender, EventArgs e)
        {
            // With ShowData, an icon tap runs the same external action, event and command as
            // tapping the text.
            if (IconTapBehavior == Controls.IconTapBehavior.ShowData)
            {
                Data_Tapped(sender, e);
            }
            else
            {
                // Without tooltip text there is nothing to show, so the tap is ignored and the
                // container keeps its current state.
                if (TooltipText.IsNullOrWhitespace()) return;

                // Each tap flips visibility, so a second tap closes an open tooltip before its
                // timer fires.
                TooltipContainer.IsVisible = !TooltipContainer.IsVisible;

                if (TooltipContainer.IsVisible)
                {
                    // Starts a one-shot auto-hide after 3 seconds; a tooltip closed and reopened
                    // within that time is still hidden when the earlier timer fires, e.g. shown at
                    // 0 s, closed at 1 s, reopened at 2 s, hidden at 3 s.
                    Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TooltipContainer.IsVisible = false;
                        });
                        // Returning false stops the timer after its first tick, so each opening
                        // schedules exactly one hide.
                        return false;
                    });
                }
            }
        }

        private async void Data_Tapped(object sender, EventArgs e)
        {
            // The switch uses the current DataType at tap time; each case awaits the external app
            // call before the event and command below run.
            switch (DataType)
            {
                case Type.Email:
                    await ExternalAppHelper.OpenEmailWithRecipient(Text);
                    break;
                case Type.Phone:
                    await ExternalAppHelper.OpenPhoneWithNumber(Text);
                    break;
                case Type.Address:
                    // Coordinates take priority over the address text; Text is used as a map
                    // search only when no Location is set.
                    if (Location != null)
                    {
                        await ExternalAppHelper.OpenMapOnLocation(Location.Latitude, Location.Longitude);
                    }
                    else
                    {
                        await ExternalAppHelper.OpenMapOnAddress(Text);
                    }

                    break;
            }

            // The event and command are raised for every DataType, including None and General,
            // which open no external app.
            DataTapped?.Invoke(this, e);
            TappedCommand?.Execute(TappedCommandParameter);
        }

        void ShowTextWithHighlight()
        {
            // A fresh FormattedString is built on every call and replaces the label's whole text,
            // so spans from earlier calls, including recolored ones, are discarded.
            var formattedText = new FormattedString();

            // With nothing to highlight, all of Text goes into one regular span.
            if (HighlightedText.IsNullOrWhitespace())
            {
                var span = new Span();
                span.Text = Text;
                span.TextColor = TextColor;
                span.FontFamily = "OpenSansRegular";
                // The span's font size repeats the SubText rule from SubTextPropertyChanged:
                // medium without sub-text, small with it.
                span.FontSize = SubText.IsNullOrWhitespace() ?
                                       (double)Xamarin.Forms.Application.Current.Resources["MediumFontText"] :
                                       (double)Xamarin.Forms.Application.Current.Resources["SmallFontText"];
                formattedText.Spans.Add(span);
            }
            else
            {
                // Lowercasing once here and lowercasing each piece below makes the match check
                // ignore case, so a piece "ST" counts as a match for HighlightedText "st".
                var highlightedSearchText = HighlightedText.ToLowerInvariant();

                // When Text is null the null-conditional skips the split, leaving at most the
                // sticky icon span; these spans set no font size of their own, unlike the single
                // span above.
                Text?.SplitAndKeepDelimeter(highlightedSearchText).ForEach(spanText =>
                {
                    var span = new Span();
                    span.Text = spanText;

                    // A piece is highlighted only when it equals the whole search text; a piece
                    // that merely contains it stays regular.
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

                    formattedText.Spans.Add(span);
                });
            }

            // Added last, after either branch above, so the sticky icon always follows the text
            // even when no text spans were produced.
            if (!StickyIcon.IsNullOrWhitespace())
            {
                var span = new Span();
                span.Text = StickyIcon;
                span.TextColor = StickyIconColor;
                // The extension sets the icon font for the chosen IconFontType; the extra true
                // argument is passed only for this span and not for the add-on label.
                span.ApplyFontAndRelated(StickyIconType, true);

                formattedText.Spans.Add(span);
            }

            // Assigning FormattedText is what makes the label show the new spans; the TextColor
            // callback later edits these same span objects.
            TextLabel.FormattedText = formattedText;
        }

        void ToggleAddonActionVisiblity()
        {
            // Only the icon string decides; a command without an icon is not shown, and an icon
            // without a command shows but does nothing when tapped.
            if (AddonActionIcon.IsNullOrWhitespace())
            {
                UpdateWithoutAddonAction();
            }
            else
            {
                UpdateWithAddonAction();
            }
        }

        void UpdateWithAddonAction()
        {
            // With the action icon shown the control has no right margin; without it,
            // UpdateWithoutAddonAction applies a 16-unit right margin instead.
            Margin = new Thickness(0);
            AddonActionLabel.AddTappedEventHandler(AddonAction_Tapped);
            AddonActionLabel.IsVisible = true;
        }

        void UpdateWithoutAddonAction()
        {
            // The tap handler is detached together with hiding the label, so a hidden action icon
            // does not run the command.
            Margin = new Thickness(0, 0, 16, 0);
            AddonActionLabel.RemoveTappedEventHandler(AddonAction_Tapped);
            AddonActionLabel.IsVisible = false;
        }

        private void AddonAction_Tapped(object sender, EventArgs e)
        {
            // Uses the command and parameter current at tap time; with no command bound the tap
            // does nothing.
            AddonActionCommand?.Execute(AddonActionCommandParameter);
        }

        #region IDispose

        public void Dispose()
        {
            // Detaches the add-on tap handler that UpdateWithAddonAction may have attached; the
            // other gesture handlers and the tooltip timer are not touched here.
            AddonActionLabel.RemoveTappedEventHandler(AddonAction_Tapped);
        }

        #endregion
    }
}
