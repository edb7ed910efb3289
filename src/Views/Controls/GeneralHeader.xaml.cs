/*
 * A page header control that shows an icon, a title, an optional right-hand action button and an
 * optional back or close control, all driven by four bindable properties. Changes to Icon, Title
 * and IconType are pushed straight into the named XAML labels by static property-changed
 * callbacks. A change to Flags picks one action mode and one back mode from their bit groups, then
 * sets button visibility, text, icon font and enabled state, and rewires the back tap handlers.
 * Taps are checked again against the current Flags before being forwarded to the IHeaderAction
 * provider given through Attach; until then the back and save taps reach nothing.
 */
using System;
using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeneralHeader : RSRContentView
    {
        public static readonly BindableProperty IconProperty = BindableProperty.Create("Icon", typeof(string), typeof(GeneralHeader), "", BindingMode.TwoWay, null, IconPropertyChanged);
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(GeneralHeader), "", BindingMode.TwoWay, null, TitlePropertyChanged);
        /// <summary>
        /// Xamarin.Forms calls the changed callback only when the value actually changes, so
        /// leaving Flags at ActionNone never runs ActionModePropertyChanged, and the buttons start
        /// with whatever visibility the XAML declares.
        /// </summary>
        public static readonly BindableProperty FlagsProperty = BindableProperty.Create("Flags", typeof(UIHeaderFlags), typeof(GeneralHeader), UIHeaderFlags.ActionNone, BindingMode.TwoWay, null, ActionModePropertyChanged);
        public static readonly BindableProperty IconTypeProperty = BindableProperty.Create("IconType", typeof(IconFontType), typeof(GeneralHeader), IconFontType.Material, BindingMode.TwoWay, null, IconTypePropertyChanged);

        /// <summary>
        /// Null until Attach is called; the tap handlers use a null-conditional call, so taps
        /// before then are dropped.
        /// </summary>
        private IHeaderAction headerActionProvider;

        public string Icon { get => (string)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public IconFontType IconType { get => (IconFontType)GetValue(IconTypeProperty); set => SetValue(IconTypeProperty, value); }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public UIHeaderFlags Flags { get => (UIHeaderFlags)GetValue(FlagsProperty); set => SetValue(FlagsProperty, value); }

        public GeneralHeader()
        {
            InitializeComponent();
            // Material is already the default, so this assignment does not fire
            // IconTypePropertyChanged; the explicit ApplyFontType call below is what sets up the
            // icon label.
            IconType = IconFontType.Material;
            ApplyFontType(IconType);
        }

        /// <summary>
        /// Replaces any earlier provider; passing null stops routing of save and back taps.
        /// </summary>
        public void Attach(IHeaderAction headerActionProvider)
        {
            this.headerActionProvider = headerActionProvider;
        }

        private static void IconPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            GeneralHeader self = (GeneralHeader)bindable;

            self.IconLabel.Text = (string)newValue;
        }

        private static void IconTypePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            GeneralHeader self = (GeneralHeader)bindable;
            IconFontType font = (IconFontType)newValue;

            self.ApplyFontType(font);
        }

        private static void TitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            GeneralHeader self = (GeneralHeader)bindable;

            self.TextLabel.Text = (string)newValue;
        }

        private static void ActionModePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            GeneralHeader self = (GeneralHeader)bindable;
            UIHeaderFlags actionFlags = (UIHeaderFlags)newValue;

            // If no branch of this chain matches, ProfileButton and SaveButton keep their previous
            // visibility and enabled state.
            if (actionFlags.HasOnlyOneFromGroup(UIHeaderFlags.Actions, UIHeaderFlags.ActionNone))
            {
                self.ProfileButton.IsVisible = false;

                self.SaveButton.IsVisible = false;
            }
            else if (actionFlags.HasOnlyOneFromGroup(UIHeaderFlags.Actions, UIHeaderFlags.ActionProfile))
            {
                self.ProfileButton.IsVisible = true;

                self.SaveButton.IsVisible = false;

                // Only the button itself gets the enabled state here, while the save-style modes
                // below also update the inner label and icon.
                self.UpdateActionViewEnabledState(actionFlags, self.ProfileButton);
            }
            else if (actionFlags.HasOnlyOneFromGroup(UIHeaderFlags.Actions, UIHeaderFlags.ActionSave))
            {
                self.ProfileButton.IsVisible = false;

                self.SaveButton.IsVisible = true;
                // Save, Select and Send all reuse SaveButton and differ only in label text, icon
                // text and icon font.
                self.SaveButtonLabel.Text = AppResources.SaveCapitalized;
                self.SaveButtonIcon.Text = "done";
                self.SaveButtonIcon.ApplyFontAndRelated(IconFontType.Material);

                self.UpdateActionViewEnabledState(actionFlags, self.SaveButton, self.SaveButtonLabel, self.SaveButtonIcon);
            }
            else if (actionFlags.HasOnlyOneFromGroup(UIHeaderFlags.Actions, UIHeaderFlags.ActionSelect))
            {
                self.ProfileButton.IsVisible = false;

                self.SaveButton.IsVisible = true;
                self.SaveButtonLabel.Text = AppResources.SelectCapitalized;
                self.SaveButtonIcon.Text = "done";
                self.SaveButtonIcon.ApplyFontAndRelated(IconFontType.Material);

                self.UpdateActionViewEnabledState(actionFlags, self.SaveButton, self.SaveButtonLabel, self.SaveButtonIcon);
            }
            else if (actionFlags.HasOnlyOneFromGroup(UIHeaderFlags.Actions, UIHeaderFlags.ActionSend))
            {
                self.ProfileButton.IsVisible = false;

                self.SaveButton.IsVisible = true;
                self.SaveButtonLabel.Text = AppResources.SendCapitalized;
                self.SaveButtonIcon.Text = "\uF14D";
                // Send switches the shared icon label to AwesomeSolid, so Save and Select must set
                // Material again when they are chosen later.
                self.SaveButtonIcon.ApplyFontAndRelated(IconFontType.AwesomeSolid);

                self.UpdateActionViewEnabledState(actionFlags, self.SaveButton, self.SaveButtonLabel, self.SaveButtonIcon);
            }

            if (actionFlags.HasOnlyOneFromGroup(UIHeaderFlags.Backs, UIHeaderFlags.BackPrevious))
            {
                // In this mode the title and icon labels follow the back enabled state too, since
                // the whole back container is the tap target.
                self.UpdateBackViewEnabledState(actionFlags, self.BackButton, self.BackIcon, self.TextLabel, self.IconLabel);
                self.PrepareForBackPrevious();
            }
            else if (actionFlags.HasOnlyOneFromGroup(UIHeaderFlags.Backs, UIHeaderFlags.BackClose))
            {
                // Here only the close button follows the back state and the labels are forced
                // enabled, because the tap goes to the button alone.
                self.UpdateBackViewEnabledState(actionFlags, self.BackButton);
                self.TextLabel.UpdateEnabledState(true);
                self.IconLabel.UpdateEnabledState(true);
                self.PrepareForBackClose();
            }
            else if (actionFlags.HasOnlyOneFromGroup(UIHeaderFlags.Backs, UIHeaderFlags.BackNone))
            {
                self.TextLabel.UpdateEnabledState(true);
                self.IconLabel.UpdateEnabledState(true);
                self.PrepareForBackNone();
                self.BackButton.IsVisible = false;
            }
        }

        private void ProfileButton_Tapped(object sender, EventArgs e)
        {
            if (!Flags.HasFlags(UIHeaderFlags.ActionProfile))
            {
                return;
            }

            // Goes through SendCommand rather than headerActionProvider, so it does not depend on
            // Attach, and it checks only that the profile bit is set.
            SendCommand(this, UICommandType.ShowProfile);
        }

        private void SaveButton_Tapped(object sender, EventArgs e)
        {
            // A tap is routed only when at least one of save, select or send is set and the action
            // state counts as enabled under the same rule as the view state; the provider receives
            // the current Flags to tell which action was meant.
            if ((!Flags.HasFlags(UIHeaderFlags.ActionSave) &&
                !Flags.HasFlags(UIHeaderFlags.ActionSelect) &&
                !Flags.HasFlags(UIHeaderFlags.ActionSend)) ||
                !IsActionEnabled(Flags))
            {
                return;
            }

            this.headerActionProvider?.RouteHeaderActionTapCommand(new HeaderActionTapCommandArg(Flags));
        }

        public override void UpdateSafeAreaPaddingForIos(Thickness safeAreaInsets)
        {
            // Only left, top and right come from the insets; the frame keeps its own bottom
            // padding.
            this.MainFrame.Padding = new Thickness(safeAreaInsets.Left, safeAreaInsets.Top, safeAreaInsets.Right, this.MainFrame.Padding.Bottom);
        }

        private void UpdateActionViewEnabledState(UIHeaderFlags modeFlags, params VisualElement[] elements)
        {
            elements.UpdateEnabledState(IsActionEnabled(modeFlags));
        }

        /// <summary>
        /// Enabled when the ActionStates bits are exactly ActionEnabled or none of them is set; any
        /// other combination of state bits disables the action. With no state bits at all, the
        /// action counts as enabled.
        /// </summary>
        private static bool IsActionEnabled(UIHeaderFlags modeFlags) =>
            (modeFlags & UIHeaderFlags.ActionStates) == UIHeaderFlags.ActionEnabled || (modeFlags & UIHeaderFlags.ActionStates) == 0;

        private void UpdateBackViewEnabledState(UIHeaderFlags modeFlags, params VisualElement[] elements)
        {
            // Same rule as IsActionEnabled, applied to the BackStates group.
            bool isEnabled = (modeFlags & UIHeaderFlags.BackStates) == UIHeaderFlags.BackEnabled || (modeFlags & UIHeaderFlags.BackStates) == 0;

            elements.UpdateEnabledState(isEnabled);
        }

        private double GetIconFontSize(IconFontType fontType)
        {
            switch (fontType)
            {
                case IconFontType.Material:
                    // The resource key must exist in the control's Resources and hold a double, or
                    // the lookup or cast throws.
                    return (double)Resources["HeaderIconSizeMaterial"];
                case IconFontType.AwesomeRegular:
                case IconFontType.AwesomeSolid:
                case IconFontType.AwesomeBrands:
                    return (double)Resources["HeaderIconSizeAwesome"];
                default:
                    // Any other font type yields a font size of 0.
                    return 0;
            }
        }

        private void ApplyFontType(IconFontType font)
        {
            // Font family, padding and size are set together so that switching IconType never
            // leaves a mix of the old and new settings.
            this.IconLabel.FontFamily = font.ToFontFamily();
            this.IconLabel.Padding = font.ToPadding();
            this.IconLabel.FontSize = GetIconFontSize(font);
        }

        private void PrepareForBackClose()
        {
            BackIcon.IsVisible = false;
            BackButton.IsVisible = true;
            BackButton.Text = "close";
            BackButton.ApplyFontAndRelated(IconFontType.Material);
            // Handlers are removed before one is added, so repeated Flags changes never subscribe
            // twice; removing a handler that is not subscribed does nothing. Only the close
            // button's handler is left active.
            BackContainerGestureRecognizer.Tapped -= BackContainer_Tapped;
            BackButtonGestureRecognizer.Tapped -= BackButton_Tapped;
            BackButtonGestureRecognizer.Tapped += BackButton_Tapped;
        }

        private void PrepareForBackPrevious()
        {
            BackButton.IsVisible = false;
            BackIcon.IsVisible = true;
            BackIcon.Text = "\uF060";
            BackIcon.ApplyFontAndRelated(IconFontType.AwesomeSolid);
            // Clears the close handler so that only the container tap is live in this mode.
            BackButtonGestureRecognizer.Tapped -= BackButton_Tapped;
            BackContainerGestureRecognizer.Tapped -= BackContainer_Tapped;
            BackContainerGestureRecognizer.Tapped += BackContainer_Tapped;
        }

        private void PrepareForBackNone()
        {
            BackIcon.IsVisible = false;
            BackButton.IsVisible = false;
            // Removes both handlers, so no back tap is routed while back is hidden.
            BackButtonGestureRecognizer.Tapped -= BackButton_Tapped;
            BackContainerGestureRecognizer.Tapped -= BackContainer_Tapped;
        }

        private void BackButton_Tapped(object sender, EventArgs e)
        {
            // Guards against a tap arriving after Flags has left close mode but before the
            // handlers were rewired.
            if (!Flags.HasOnlyOneFromGroup(UIHeaderFlags.Backs, UIHeaderFlags.BackClose))
            {
                return;
            }

            // Both back modes pass null, so the provider cannot tell close from previous by the
            // argument.
            this.headerActionProvider?.RouteHeaderBackTapCommand(null);
        }

        private void BackContainer_Tapped(object sender, EventArgs e)
        {
            // Same guard as BackButton_Tapped, for previous mode.
            if (!Flags.HasOnlyOneFromGroup(UIHeaderFlags.Backs, UIHeaderFlags.BackPrevious))
            {
                return;
            }

            this.headerActionProvider?.RouteHeaderBackTapCommand(null);
        }
    }
}
