/*
 * Builds the forgot-password page's view tree in code: a tinted background image, a shadowed
 * header bar with back and help icons, and a scrolling form. InitializeComponent registers
 * page-level styles, creates four bound entries and assembles them through the factory helpers
 * into one stack. Each row's visibility is bound to ShowUsernameForm, ShowVerificationCodeForm or
 * ShowResetPasswordForm on the binding context. Helpers read Application.Current.Resources, so
 * app-level resources must exist before the page is constructed.
 */
using RapidServiceRequest.Resx;
using RapidServiceRequest.Views.Controls;
using System.ComponentModel;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace RapidServiceRequest.Views
{
    public partial class ResetPasswordPage : RSRPage
    {
        private Label BackButton, IconLabel, TextLabel, HelpButton;
        private StackLayout BackContainer, UsernameForm;
        private Frame MainFrame;
        private Grid MainContainer;
        private RadEntry txb_Username, txb_VerificationCode, txb_Password, txb_ConfirmPassword;

        /// <summary>
        /// The styles are created and stored first because later controls reference them both by
        /// variable and by key. The background grid and MainContainer share one cell of the root
        /// grid, so the header and form draw over the image.
        /// </summary>
        private void InitializeComponent()
        {
            var headerColor = Color.FromRgba(3, 102, 203, 221);
            BackgroundColor = headerColor;

            Resources.Add("HeaderIconSizeMaterial", 25d);
            Resources.Add("HeaderIconSizeAwesome", 21d);

            var headerBarShadow = new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = Frame.HasShadowProperty, Value = true },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0) },
                    new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0) },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = AppResource<object>("AppPrimaryColor") },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 50d },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand }
                }
            };
            Resources.Add("HeaderBarShadow", headerBarShadow);

            var headerIconLabel = new Style(typeof(Label))
            {
                BasedOn = AppResource<Style>("IconLabel"),
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = AppResource<object>("LargeFontIcon") },
                    new Setter { Property = Label.TextColorProperty, Value = Color.White },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(8, 0, 8, 0) }
                }
            };
            Resources.Add("HeaderIconLabel", headerIconLabel);

            var headerButtonLabel = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = AppResource<object>("LargeFontText") },
                    new Setter { Property = Label.TextColorProperty, Value = Color.White },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(8, 0, 8, 0) }
                }
            };
            Resources.Add("HeaderButtonLabel", headerButtonLabel);

            var headerTextLabel = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.FontSizeProperty, Value = AppResource<object>("LargeFontText") },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand },
                    new Setter { Property = Label.TextColorProperty, Value = Color.White },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                }
            };
            Resources.Add("HeaderTextLabel", headerTextLabel);

            Resources.Add(new Style(typeof(RadBorder))
            {
                Setters =
                {
                    new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0, 2, 0, 2) },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White }
                }
            });

            var authEntry = new Style(typeof(RadEntry))
            {
                BasedOn = AppResource<Style>("EntryBaseStyle"),
                Setters =
                {
                    new Setter { Property = RadEntry.PaddingProperty, Value = new Thickness(0) },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = RadEntry.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent }
                }
            };
            Resources.Add("AuthEntry", authEntry);

            // Background
            var backgroundGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new Image { Aspect = Aspect.AspectFill, Source = "auth_background.png" },
                    new Frame { BackgroundColor = headerColor }
                }
            };

            // Header
            BackButton = new Label
            {
                Margin = new Thickness(8, 0, -8, 0),
                HorizontalOptions = LayoutOptions.Start,
                Style = headerIconLabel,
                Text = "chevron_left",
                WidthRequest = 40
            };
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += BackButton_Clicked;
            BackButton.GestureRecognizers.Add(backTap);

            IconLabel = new Label
            {
                Margin = new Thickness(8, 0, 8, 0),
                HorizontalOptions = LayoutOptions.Start,
                Style = headerIconLabel,
                Text = "lock"
            };

            TextLabel = new Label
            {
                Margin = new Thickness(0),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1,
                Style = headerTextLabel,
                Text = AppResources.Password_ForgotPassword
            };

            BackContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                Children = { BackButton, IconLabel, TextLabel }
            };
            Grid.SetColumn(BackContainer, 0);

            HelpButton = new Label
            {
                Margin = new Thickness(8),
                HorizontalOptions = LayoutOptions.End,
                Style = headerIconLabel,
                Text = "help"
            };
            Grid.SetColumn(HelpButton, 1);
            var helpTap = new TapGestureRecognizer();
            helpTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowSupportDialogCommand");
            HelpButton.GestureRecognizers.Add(helpTap);

            var headerGrid = new Grid
            {
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Children = { BackContainer, HelpButton }
            };

            MainFrame = new Frame
            {
                CornerRadius = 0,
                Style = headerBarShadow,
                Content = headerGrid
            };
            Grid.SetRow(MainFrame, 0);

            // Form
            var logoGrid = new Grid
            {
                HeightRequest = 180,
                VerticalOptions = LayoutOptions.Start,
                Children =
                {
                    new Image
                    {
                        Margin = new Thickness(16),
                        HorizontalOptions = LayoutOptions.Center,
                        Source = "logo_horizontal.png",
                        VerticalOptions = LayoutOptions.Center
                    }
                }
            };

            txb_Username = CreateEntry(authEntry, "Username", AppResources.Username, false);
            txb_VerificationCode = CreateEntry(AppResource<Style>("EntryBaseStyle"), "VerificationCode", AppResources.VerificationCode, false);
            txb_Password = CreateEntry(AppResource<Style>("EntryBaseStyle"), "Password", AppResources.Password, true);
            txb_ConfirmPassword = CreateEntry(AppResource<Style>("EntryBaseStyle"), "ConfirmPassword", AppResources.Password_Confirm, true);

            var formStack = new StackLayout
            {
                Margin = new Thickness(12, 12, 12, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    CreateEntryBorder("ShowUsernameForm", "person", txb_Username),
                    CreateActionButton("RequestVerificationCodeCommand", "RequestVerificationCodeFormValid", "ShowUsernameForm", AppResources.RequestVerificationCodeCapitalized),
                    CreateMessageLabel(new Thickness(0, 12, 0, 0), "ShowUsernameForm", AppResources.EnterUsernameMessage),
                    CreateEntryBorder("ShowVerificationCodeForm", "lock", txb_VerificationCode),
                    CreateActionButton("VerifyCodeCommand", "VerificationCodeFormValid", "ShowVerificationCodeForm", AppResources.VerifyCodeCapitalized),
                    CreateMessageLabel(new Thickness(0, 12, 0, 0), "ShowVerificationCodeForm", AppResources.EnterVerificationCodeMessage),
                    CreateMessageLabel(new Thickness(0, -25, 0, 0), "ShowResetPasswordForm", AppResources.PasswordReset_Message),
                    CreateEntryBorder("ShowResetPasswordForm", "lock", txb_Password),
                    CreateEntryBorder("ShowResetPasswordForm", "lock", txb_ConfirmPassword),
                    CreateActionButton("ChangePasswordCommand", "ResetPasswordFormValid", "ShowResetPasswordForm", AppResources.Password_ChangeCapitalized)
                }
            };

            UsernameForm = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 400,
                Children = { logoGrid, formStack }
            };

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Content = UsernameForm
            };
            Grid.SetRow(scrollView, 1);

            MainContainer = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                Children = { MainFrame, scrollView }
            };

            Content = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { backgroundGrid, MainContainer }
            };
        }

        /// <summary>
        /// A stored value of another type throws InvalidCastException; for
        /// AppResource&lt;double&gt; the resource must be a boxed double, not an int.
        /// </summary>
        private static T AppResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        private static RadEntry CreateEntry(Style style, string textPath, string watermark, bool isPassword)
        {
            var entry = new RadEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = style,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                WatermarkText = watermark
            };
            // Only a true flag touches IsPassword, so non-password entries keep the control's
            // default.
            if (isPassword)
            {
                entry.IsPassword = true;
            }
            // The path is resolved against the page's BindingContext, for example "Password" for
            // the new-password entry.
            entry.SetBinding(RadEntry.TextProperty, textPath);
            // Column 1 matches CreateEntryBorder's grid, where the icon takes the auto-width
            // column 0 and the entry fills the star column.
            Grid.SetColumn(entry, 1);
            return entry;
        }

        private static RadBorder CreateEntryBorder(string isVisiblePath, string iconText, RadEntry entry)
        {
            var icon = new Label
            {
                Margin = new Thickness(4, 0, 4, 0),
                HorizontalOptions = LayoutOptions.Center,
                Style = AppResource<Style>("EntryIconLabel"),
                Text = iconText,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(icon, 0);

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                Children = { icon, entry }
            };

            var border = new RadBorder
            {
                Margin = new Thickness(0, 12, 0, 0),
                BackgroundColor = Color.White,
                BorderColor = Color.White,
                CornerRadius = new Thickness(4),
                HeightRequest = 50,
                Content = grid
            };
            // With each step bound to its own flag, the context decides which step's rows appear.
            border.SetBinding(VisualElement.IsVisibleProperty, isVisiblePath);
            return border;
        }

        private static IconButton CreateActionButton(string commandPath, string validPath, string isVisiblePath, string text)
        {
            var button = new IconButton
            {
                Margin = new Thickness(0, 12, 0, 0),
                ContentBackgroundColor = AppResource<Color>("ButtonImportantColor"),
                FontSize = AppResource<double>("MediumFontText")
            };
            button.SetValue(IconButton.BorderColorProperty, Color.White);
            button.SetBinding(IconButton.CommandProperty, commandPath);
            // Enabled state and opacity share validPath, so an invalid form shows its button both
            // disabled and dimmed through the converter.
            button.SetBinding(VisualElement.IsEnabledProperty, validPath);
            button.SetBinding(VisualElement.IsVisibleProperty, isVisiblePath);
            button.SetBinding(VisualElement.OpacityProperty, new Binding(validPath, converter: AppResource<IValueConverter>("BoolEnabledToOpacityConverter")));
            button.SetValue(IconButton.TextProperty, text);
            button.SetValue(IconButton.TextColorProperty, Color.White);
            return button;
        }

        /// <summary>
        /// The reset message is given a top margin of -25, which pulls it up toward the rows above
        /// it.
        /// </summary>
        private static Label CreateMessageLabel(Thickness margin, string isVisiblePath, string text)
        {
            var label = new Label
            {
                Margin = margin,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = text,
                TextColor = Color.White
            };
            label.SetBinding(VisualElement.IsVisibleProperty, isVisiblePath);
            return label;
        }
    }
}
