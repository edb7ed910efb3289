/*
 * Builds one job card in code. Every binding path resolves against the card's BindingContext, the
 * job item, and paths starting with Job. go through its Job object. The frame stacks the header
 * grid, the date grid, the address grid, a divider and the button. Each grid has a star column
 * that gets the leftover width beside an auto column sized to its content. Styles, colors, sizes
 * and converters are read from Application.Current.Resources on each call, so they must be
 * registered before the first card is made.
 */
using System;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Views.Controls;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Home
{
    /// <summary>
    /// The job card of the home screen lists (verify location, awaiting confirmation), bound to a
    /// JobViewModel: client and status, jobsite, date and time, equipment, address and yards, then
    /// one action button. Tapping the card runs the list view model's command found by
    /// <paramref name="viewModelType"/> and <paramref name="tapCommandPath"/>; tapping the button
    /// raises <paramref name="buttonTapped"/> with the button as sender and the JobViewModel as the
    /// TappedEventArgs parameter.
    /// </summary>
    internal static class JobCardTemplate
    {
        internal static View Create(Type viewModelType, string tapCommandPath, string buttonText, EventHandler buttonTapped)
        {
            // Looks only in the application-wide dictionary. A missing key makes the indexer throw
            // KeyNotFoundException, and each cast below throws InvalidCastException if the
            // resource has another type, so any bad key fails the whole card.
            object R(string key) => Application.Current.Resources[key];
            var plainTextColor = (Color)R("PlainTextColor");

            var card = new RSRFrame { Style = (Style)R("JobTile2") };
            var cardTap = new TapGestureRecognizer();
            // The command comes from the nearest ancestor whose BindingContext is of
            // viewModelType, so the card must be hosted inside a view bound to that list view
            // model. tapCommandPath is resolved on that model, not on the job item.
            cardTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(tapCommandPath, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, viewModelType)));
            // The "." path passes the card's own BindingContext, the job item, to the command as
            // its parameter.
            cardTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            card.GestureRecognizers.Add(cardTap);

            // Client, status and jobsite
            var headerGrid = new Grid { Margin = new Thickness(10, 0) };
            // Column 0 takes whatever width column 1 leaves; column 1 is sized to the status text
            // and icon. Row 1 holds the jobsite line.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var clientName = new Label { Style = (Style)R("ClientName") };
            clientName.SetBinding(Label.TextProperty, "Job.ClientName");
            headerGrid.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { new Label { Style = (Style)R("ClientIcon") }, clientName }
            }, 0, 0);

            var statusText = new Label { Style = (Style)R("JobStatusText") };
            statusText.SetBinding(Label.TextProperty, "JobStatusName");
            statusText.SetBinding(Label.TextColorProperty, "JobStatusColor");
            var statusIcon = new Label();
            statusIcon.SetBinding(Label.PaddingProperty, "JobStatusIconPadding");
            statusIcon.SetBinding(Label.FontFamilyProperty, "JobStatusIconFont");
            statusIcon.SetBinding(Label.FontSizeProperty, "JobStatusIconSize");
            // The bound padding, font family and size keep their values even though this style is
            // set after them, because a value from a binding outranks a style setter.
            statusIcon.Style = (Style)R("JobInfoIconSmall");
            statusIcon.SetBinding(Label.TextProperty, "JobStatusIcon");
            statusIcon.SetBinding(Label.TextColorProperty, "JobStatusColor");
            headerGrid.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Children = { statusText, statusIcon }
            }, 1, 0);

            var jobsiteIcon = new Label();
            jobsiteIcon.SetBinding(Label.PaddingProperty, "JobsiteTypeIconPadding");
            jobsiteIcon.SetBinding(Label.FontFamilyProperty, "JobsiteTypeIconFont");
            jobsiteIcon.SetBinding(Label.FontSizeProperty, "JobsiteTypeIconSize");
            jobsiteIcon.Style = (Style)R("JobInfoIconLarge");
            jobsiteIcon.SetBinding(Label.TextProperty, "JobsiteTypeIcon");
            // Unlike the status icon, the jobsite icon has a fixed color; only its glyph, font,
            // size and padding follow the bound jobsite type properties.
            jobsiteIcon.TextColor = (Color)R("ImportantTextColor");
            var jobsiteName = new Label
            {
                Margin = new Thickness(3, 0, 0, 0),
                FontSize = (double)R("MediumFontText"),
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)R("ImportantTextColor")
            };
            jobsiteName.SetBinding(Label.TextProperty, "Job.JobsiteName");
            var powerline = new Label { Margin = new Thickness(3, 2, 0, 0), Style = (Style)R("JobInfoIconLarge"), Text = "flash_on", TextColor = Color.Red };
            // Shown only while Job.IsPowerlinePresent is true. The COD label below is toggled the
            // same way by Job.IsCOD, so the jobsite line carries zero, one or two extra icons.
            powerline.SetBinding(VisualElement.IsVisibleProperty, "Job.IsPowerlinePresent");
            var cod = new Label { Style = (Style)R("JobInfoIconLarge"), Text = "attach_money", TextColor = Color.FromHex("#FFA500") };
            cod.SetBinding(VisualElement.IsVisibleProperty, "Job.IsCOD");
            var jobsiteLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { jobsiteIcon, jobsiteName, powerline, cod }
            };
            headerGrid.Children.Add(jobsiteLayout, 0, 1);
            // The jobsite line is placed in column 0 of row 1 and then spanned over both columns,
            // so a long name can also use the width under the status.
            Grid.SetColumnSpan(jobsiteLayout, 2);

            // Date, time and equipment
            var dateGrid = new Grid { Margin = new Thickness(10, 0) };
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var date = new Label { Margin = new Thickness(5, 0, 4, 0), FontSize = (double)R("SmallText"), TextColor = plainTextColor };
            // Date and time are shown exactly as the Job's string properties give them; the card
            // applies no format of its own.
            date.SetBinding(Label.TextProperty, "Job.JobDateLocalString");
            var time = new Label { Margin = new Thickness(4, 0, 4, 0), FontSize = (double)R("SmallText"), TextColor = plainTextColor };
            time.SetBinding(Label.TextProperty, "Job.JobTimeLocalString");
            dateGrid.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children =
                {
                    new Label { Style = (Style)R("JobInfoIconLarge"), Text = "today", TextColor = plainTextColor },
                    date,
                    new Label { Style = (Style)R("JobInfoIconLarge"), Text = "schedule", TextColor = plainTextColor },
                    time
                }
            }, 0, 0);

            var minSize = new Span { FontFamily = "OpenSansBold", TextColor = plainTextColor };
            minSize.SetBinding(Span.TextProperty, "Job.EqMinSize");
            var separator = new Span { TextColor = plainTextColor };
            // The separator binds to EqMaxSize through EquipmentSeparatorConverter. That converter
            // decides from the maximum value what, if anything, appears between the two sizes, and
            // the separator updates whenever that value changes.
            separator.SetBinding(Span.TextProperty, new Binding("Job.EqMaxSize", converter: (IValueConverter)R("EquipmentSeparatorConverter")));
            // A span's own FontSize overrides the label's TinyText size for that span only. The
            // maximum size therefore renders at 12, while the minimum size and the separator keep
            // the label's size.
            var maxSize = new Span { FontSize = 12, TextColor = plainTextColor };
            maxSize.SetBinding(Span.TextProperty, "Job.EqMaxSize");
            dateGrid.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children =
                {
                    new Label { Style = (Style)R("JobInfoIconSmall"), Text = "rv_hookup", TextColor = (Color)R("AppPrimaryColor") },
                    new Label
                    {
                        FontSize = (double)R("TinyText"),
                        LineBreakMode = LineBreakMode.TailTruncation,
                        FormattedText = new FormattedString { Spans = { minSize, separator, maxSize } }
                    }
                }
            }, 1, 0);

            // Address, verify state and yards
            var addressGrid = new Grid { Margin = new Thickness(10, 5, 10, 0) };
            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Tail truncation ends a long address with an ellipsis instead of wrapping it.
            var address = new Label { FontSize = 14, LineBreakMode = LineBreakMode.TailTruncation, TextColor = plainTextColor, VerticalOptions = LayoutOptions.Start };
            address.SetBinding(Label.TextProperty, "Job.Address");
            // The negative horizontal padding pulls the verify glyph one unit closer to its
            // neighbors on each side.
            var verifyIcon = new Label { Margin = new Thickness(0, 1, 0, 0), Padding = new Thickness(-1, 0), Style = (Style)R("JobInfoIconSmall"), VerticalOptions = LayoutOptions.Start };
            verifyIcon.SetBinding(Label.TextProperty, "Job.VerifyIcon");
            // Glyph and color come from separate properties: VerifyIcon picks the symbol, and
            // IsVerified, run through IsVerifiedColorConverter, picks the color.
            verifyIcon.SetBinding(Label.TextColorProperty, new Binding("Job.IsVerified", converter: (IValueConverter)R("IsVerifiedColorConverter")));
            addressGrid.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label { Margin = new Thickness(2, 1, 1, 0), Style = (Style)R("JobInfoIconSmall"), Text = "room", TextColor = plainTextColor, VerticalOptions = LayoutOptions.Start },
                    address,
                    verifyIcon
                }
            }, 0, 0);
            var yards = new Label { Margin = new Thickness(0, 2, 0, 0), FontSize = (double)R("TinyText"), TextColor = plainTextColor, VerticalOptions = LayoutOptions.Start };
            // YardsEstimated is bound without a converter or string format, so it shows as the
            // value's default text, followed by the yards abbreviation label.
            yards.SetBinding(Label.TextProperty, "Job.YardsEstimated");
            addressGrid.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children =
                {
                    new Label { Margin = new Thickness(0, 1, 0, 0), Style = (Style)R("JobInfoIconSmall"), Text = "play_for_work", TextColor = plainTextColor, VerticalOptions = LayoutOptions.Start },
                    yards,
                    new Label { Margin = new Thickness(2, 2, 0, 0), FontSize = (double)R("TinyText"), Text = AppResources.Abbreviation_Yards, TextColor = plainTextColor, VerticalOptions = LayoutOptions.Start }
                }
            }, 1, 0);

            // Action button
            var button = new IconButton
            {
                Margin = new Thickness(10, 0),
                BorderColor = Color.White,
                ContentBackgroundColor = (Color)R("AppPrimaryColor"),
                CornerRadius = 4,
                Icon = "done",
                Text = buttonText,
                TextColor = Color.White
            };
            var buttonTap = new TapGestureRecognizer();
            // No command is bound, but this binding still matters: Tapped receives TappedEventArgs
            // whose Parameter is the CommandParameter, here the job item.
            buttonTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            // The one buttonTapped delegate is attached to every card built with it, so the
            // handler must tell jobs apart by that parameter rather than by state it captured.
            buttonTap.Tapped += buttonTapped;
            button.GestureRecognizers.Add(buttonTap);

            // The 1-unit BoxView, black at 0.06 opacity, draws a faint line between the job
            // details and the button.
            card.Content = new StackLayout
            {
                Children =
                {
                    headerGrid,
                    dateGrid,
                    addressGrid,
                    new BoxView { Margin = new Thickness(0, 10, 0, 5), HeightRequest = 1, Opacity = 0.06, Color = Color.Black },
                    button
                }
            };
            return card;
        }
    }
}
