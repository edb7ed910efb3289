/*
 * Builds the reset-password screen in code on top of its XAML layout. Each constructor creates an
 * authenticating AppService, passes it to a ResetPasswordViewModel with a callback wrapping wm,
 * loads the XAML, sets the view model as binding context, and appends a Telerik list to
 * UsernameForm that shows the view model's Errors. Messages sent through the callback reach wm,
 * which shows them as an alert. The two constructors differ only in whether a username is passed
 * on.
 */
using RapidServiceRequest.Services;
using RapidServiceRequest.ViewModels;
using System;
using System.ComponentModel;
using Telerik.XamarinForms.DataControls;

namespace RapidServiceRequest.Views
{
    [DesignTimeVisible(false)]
    public partial class ResetPasswordPage : RSRPage
    {
        private AppService AppService { get; set; }
        private ResetPasswordViewModel ViewModel { get; set; }
        /// <summary>
        /// Prefills the view model with the given email as its username; the parameterless
        /// constructor below builds the same page without it.
        /// </summary>
        public ResetPasswordPage(string UserEmail)
        {
            AppService = new AppService(Authentication: true);
            // wm is wrapped as the view model's callback, so messages from the reset flow appear
            // as alerts on this page.
            ViewModel = new(AppService, Username: UserEmail, Callback: new(wm));
            
            // Loads the XAML and sets named elements such as UsernameForm, which the list is added
            // to at the end.
            InitializeComponent();
            
            BindingContext = ViewModel;
            
            // Each item in the error list is drawn from the template below, on the primary color
            // with no separators.
            RadListView lv = new()
            {
                BackgroundColor = AppColors.Primary,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                SeparatorVisibility = Xamarin.Forms.SeparatorVisibility.None,
                ItemTemplate = new Xamarin.Forms.DataTemplate(() =>
                {
                    Xamarin.Forms.Grid Container = new()
                    {
                        Margin = new Xamarin.Forms.Thickness(0),
                        Padding = new Xamarin.Forms.Thickness(0),
                        ColumnDefinitions = { new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) } },
                        VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                        BackgroundColor = AppColors.Primary
                    };

                    Xamarin.Forms.Label txtLabel = new()
                    {
                        FontSize = 18,
                        TextColor = AppColors.TextPrimary,
                        Margin = new Xamarin.Forms.Thickness(10, 10),
                        BackgroundColor = AppColors.Primary
                    };
                    // The binding is relative to each item, so items in Errors need a Text
                    // property; without one the label stays empty.
                    txtLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding("Text"));

                    Container.Children.Add(txtLabel, 0, 0);

                    return new Xamarin.Forms.ViewCell() { View = Container };
                })
            };

            // The path resolves against the list's inherited BindingContext, which becomes the
            // view model once the list joins UsernameForm below.
            lv.SetBinding(RadListView.ItemsSourceProperty, new Xamarin.Forms.Binding("Errors"));

            // Appended last, so the list follows the form's XAML-defined children.
            UsernameForm.Children.Add(lv);
        }
        public ResetPasswordPage()
        {
            AppService = new AppService(Authentication: true);
            // No username is passed here, so the view model starts without one.
            ViewModel = new(AppService, Callback: new(wm));
            
            InitializeComponent();
            
            BindingContext = ViewModel;

            RadListView lv = new()
            {
                BackgroundColor = AppColors.Primary,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                SeparatorVisibility = Xamarin.Forms.SeparatorVisibility.None,
                ItemTemplate = new Xamarin.Forms.DataTemplate(() =>
                {
                    Xamarin.Forms.Grid Container = new()
                    {
                        Margin = new Xamarin.Forms.Thickness(0),
                        Padding = new Xamarin.Forms.Thickness(0),
                        ColumnDefinitions = { new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) } },
                        VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                        BackgroundColor = AppColors.Primary
                    };

                    Xamarin.Forms.Label txtLabel = new()
                    {
                        FontSize = 18,
                        TextColor = AppColors.TextPrimary,
                        Margin = new Xamarin.Forms.Thickness(10, 10),
                        BackgroundColor = AppColors.Primary
                    };
                    txtLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding("Text"));

                    Container.Children.Add(txtLabel, 0, 0);

                    return new Xamarin.Forms.ViewCell() { View = Container };
                })
            };

            lv.SetBinding(RadListView.ItemsSourceProperty, new Xamarin.Forms.Binding("Errors"));

            UsernameForm.Children.Add(lv);
        }
        /// <summary>
        /// Receives titled messages from the view model; being async void, the caller returns
        /// without waiting for the alert to close.
        /// </summary>
        private async void wm(object sender, Common.MessageWithTitle arg)
        {
            // The button text comes from the localized resources.
            await DisplayAlert(arg.Title, arg.Message, Resx.AppResources.OkCapitalized);
        }
    }
}
