/*
 * Builds the cell that shows one job in a list, in code rather than XAML. The cell is a ViewCell
 * holding a styled RSRFrame, and the frame stacks a header grid, a thin separator line, a schedule
 * grid and an address grid from top to bottom. Each label binds to its cell's binding context,
 * either to a direct property (status name, color and icon settings) or through that context's Job
 * property (client, jobsite, date, equipment, address, yards). Styles, colors, font sizes and two
 * value converters are looked up by key in the application's Resources, so every key used here
 * must exist before the method runs and must hold a value of the cast type.
 */
using RapidServiceRequest.Resx;
using RapidServiceRequest.Views.Controls;
using Xamarin.Forms;

namespace RapidServiceRequest
{
	public partial class RSRApp : Application
	{
        /// <summary>
        /// Every call creates a new, unshared tree of views and returns the finished ViewCell typed
        /// as object, so each call yields an independent cell.
        /// </summary>
        private object LoadDataTemplate()
        {
            var clientIcon = new Label
            {
                Style = (Style)Resources["ClientIcon"],
            };
            var clientName = new Label
            {
                Style = (Style)Resources["ClientName"],
            };
            // The dotted path is resolved against the cell's binding context at runtime, first
            // reading Job and then its ClientName.
            clientName.SetBinding(Label.TextProperty, "Job.ClientName");
            var clientLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { clientIcon, clientName }
            };
            // Row and column are attached properties set on the child before it is added to
            // headerGrid; the grid reads them when it lays out its children.
            Grid.SetRow(clientLayout, 0);
            Grid.SetColumn(clientLayout, 0);

            var statusText = new Label
            {
                Style = (Style)Resources["JobStatusText"],
            };
            statusText.SetBinding(Label.TextProperty, "JobStatusName");
            statusText.SetBinding(Label.TextColorProperty, "JobStatusColor");
            var statusIcon = new Label();
            // Padding, font family and size come from the binding context rather than being fixed,
            // so each job's status can use a different icon font and size.
            statusIcon.SetBinding(Label.PaddingProperty, "JobStatusIconPadding");
            statusIcon.SetBinding(Label.FontFamilyProperty, "JobStatusIconFont");
            statusIcon.SetBinding(Label.FontSizeProperty, "JobStatusIconSize");
            // The style is assigned after the bindings, but the bound values still win, because
            // Xamarin.Forms gives style setters lower precedence than values set on the element.
            statusIcon.Style = (Style)Resources["JobInfoIconSmall"];
            statusIcon.SetBinding(Label.TextProperty, "JobStatusIcon");
            statusIcon.SetBinding(Label.TextColorProperty, "JobStatusColor");
            var statusLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Children = { statusText, statusIcon }
            };
            Grid.SetRow(statusLayout, 0);
            Grid.SetColumn(statusLayout, 1);

            var jobsiteTypeIcon = new Label();
            jobsiteTypeIcon.SetBinding(Label.PaddingProperty, "JobsiteTypeIconPadding");
            jobsiteTypeIcon.SetBinding(Label.FontFamilyProperty, "JobsiteTypeIconFont");
            jobsiteTypeIcon.SetBinding(Label.FontSizeProperty, "JobsiteTypeIconSize");
            jobsiteTypeIcon.Style = (Style)Resources["JobInfoIconLarge"];
            jobsiteTypeIcon.SetBinding(Label.TextProperty, "JobsiteTypeIcon");
            // Setting TextColor directly overrides any color from the JobInfoIconLarge style,
            // whatever the order of the two assignments.
            jobsiteTypeIcon.TextColor = (Color)Resources["ImportantTextColor"];
            var jobsiteName = new Label
            {
                Margin = new Thickness(3, 0, 0, 0),
                FontSize = (double)Resources["MediumFontText"],
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            jobsiteName.SetBinding(Label.TextProperty, "Job.JobsiteName");
            jobsiteName.TextColor = (Color)Resources["ImportantTextColor"];
            var powerlineIcon = new Label
            {
                Margin = new Thickness(3, 2, 0, 0),
            };
            // When IsPowerlinePresent is false, the icon is hidden and the horizontal StackLayout
            // gives it no space, so the name's neighbour moves left; the COD icon below works the
            // same way.
            powerlineIcon.SetBinding(VisualElement.IsVisibleProperty, "Job.IsPowerlinePresent");
            powerlineIcon.Style = (Style)Resources["JobInfoIconLarge"];
            powerlineIcon.Text = "flash_on";
            powerlineIcon.TextColor = Color.Red;
            var codIcon = new Label
            {
                Margin = new Thickness(0, 0, 0, 0),
            };
            codIcon.SetBinding(VisualElement.IsVisibleProperty, "Job.IsCOD");
            codIcon.Style = (Style)Resources["JobInfoIconLarge"];
            codIcon.Text = "attach_money";
            // FromHex accepts the hex string without a leading '#'.
            codIcon.TextColor = Color.FromHex("FFA500");
            var jobsiteLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { jobsiteTypeIcon, jobsiteName, powerlineIcon, codIcon }
            };
            Grid.SetRow(jobsiteLayout, 1);
            Grid.SetColumn(jobsiteLayout, 0);
            // Spanning both columns lets the jobsite row use the full header width instead of only
            // the star column beside the status.
            Grid.SetColumnSpan(jobsiteLayout, 2);

            // Column 0 takes whatever width is left, while column 1 sizes to the status block. For
            // example, on a 360-wide cell the 10-unit side margins leave 340; a 100-wide status
            // leaves about 240 for the client name, less the grid's column spacing.
            var headerGrid = new Grid
            {
                Margin = new Thickness(10, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children = { clientLayout, statusLayout, jobsiteLayout }
            };

            // A 1-unit-high line, black at 6% opacity, with 10 units of space above and below
            // between the header and the schedule row.
            var separator = new BoxView
            {
                Margin = new Thickness(0, 10),
                HeightRequest = 1,
                Opacity = 0.06d,
                Color = Color.Black,
            };

            var dateIcon = new Label
            {
                Style = (Style)Resources["JobInfoIconLarge"],
                Text = "today",
                TextColor = (Color)Resources["PlainTextColor"],
            };
            var dateText = new Label
            {
                Margin = new Thickness(5, 0, 4, 0),
                FontSize = (double)Resources["SmallText"],
            };
            dateText.SetBinding(Label.TextProperty, "Job.JobDateLocalString");
            dateText.TextColor = (Color)Resources["PlainTextColor"];
            var timeIcon = new Label
            {
                Style = (Style)Resources["JobInfoIconLarge"],
                Text = "schedule",
                TextColor = (Color)Resources["PlainTextColor"],
            };
            var timeText = new Label
            {
                Margin = new Thickness(4, 0, 4, 0),
                FontSize = (double)Resources["SmallText"],
            };
            timeText.SetBinding(Label.TextProperty, "Job.JobTimeLocalString");
            timeText.TextColor = (Color)Resources["PlainTextColor"];
            var scheduleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { dateIcon, dateText, timeIcon, timeText }
            };
            Grid.SetRow(scheduleLayout, 0);
            Grid.SetColumn(scheduleLayout, 0);

            var equipmentIcon = new Label
            {
                Style = (Style)Resources["JobInfoIconSmall"],
                Text = "rv_hookup",
                TextColor = (Color)Resources["AppPrimaryColor"],
            };
            // The minimum size is shown in bold and the maximum in font size 12, so the two halves
            // of the range look different inside one label.
            var minSizeSpan = new Span
            {
                FontFamily = "OpenSansBold",
            };
            minSizeSpan.SetBinding(Span.TextProperty, "Job.EqMinSize");
            minSizeSpan.TextColor = (Color)Resources["PlainTextColor"];
            var separatorSpan = new Span();
            // The separator's text comes from EqMaxSize through EquipmentSeparatorConverter rather
            // than being fixed, so what appears between the two sizes depends on the max-size
            // value as that converter maps it.
            separatorSpan.SetBinding(Span.TextProperty, new Binding("Job.EqMaxSize", converter: (IValueConverter)Resources["EquipmentSeparatorConverter"]));
            separatorSpan.TextColor = (Color)Resources["PlainTextColor"];
            var maxSizeSpan = new Span
            {
                FontSize = 12,
            };
            maxSizeSpan.SetBinding(Span.TextProperty, "Job.EqMaxSize");
            maxSizeSpan.TextColor = (Color)Resources["PlainTextColor"];
            // All three spans sit in one label, so tail truncation cuts the range as a whole when
            // the auto column cannot fit it.
            var equipmentText = new Label
            {
                FontSize = (double)Resources["TinyText"],
                LineBreakMode = LineBreakMode.TailTruncation,
                FormattedText = new FormattedString
                {
                    Spans = { minSizeSpan, separatorSpan, maxSizeSpan }
                },
            };
            // Like the status block, the equipment block sits in the auto-width column 1 of its
            // grid, so it keeps its full width and the date and time take the rest.
            var equipmentLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { equipmentIcon, equipmentText }
            };
            Grid.SetRow(equipmentLayout, 0);
            Grid.SetColumn(equipmentLayout, 1);

            var scheduleGrid = new Grid
            {
                Margin = new Thickness(10, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children = { scheduleLayout, equipmentLayout }
            };

            // VerticalOptions.Start keeps the icons level with the top of the address text, and
            // the small margins nudge each glyph to line up with it.
            var addressIcon = new Label
            {
                Margin = new Thickness(2, 1, 1, 0),
                Style = (Style)Resources["JobInfoIconSmall"],
                Text = "room",
                TextColor = (Color)Resources["PlainTextColor"],
                VerticalOptions = LayoutOptions.Start,
            };
            var addressText = new Label
            {
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            // With tail truncation, a long address is cut short with an ellipsis instead of
            // pushing the yards block out of the row.
            addressText.SetBinding(Label.TextProperty, "Job.Address");
            addressText.TextColor = (Color)Resources["PlainTextColor"];
            addressText.VerticalOptions = LayoutOptions.Start;
            var verifyIcon = new Label
            {
                Margin = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(-1, 0),
                Style = (Style)Resources["JobInfoIconSmall"],
            };
            // The glyph comes from Job.VerifyIcon and the color from Job.IsVerified through
            // IsVerifiedColorConverter, so the two can change independently.
            verifyIcon.SetBinding(Label.TextProperty, "Job.VerifyIcon");
            verifyIcon.SetBinding(Label.TextColorProperty, new Binding("Job.IsVerified", converter: (IValueConverter)Resources["IsVerifiedColorConverter"]));
            verifyIcon.VerticalOptions = LayoutOptions.Start;
            var addressLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { addressIcon, addressText, verifyIcon }
            };
            Grid.SetRow(addressLayout, 0);
            Grid.SetColumn(addressLayout, 0);

            var yardsIcon = new Label
            {
                Margin = new Thickness(0, 1, 0, 0),
                Style = (Style)Resources["JobInfoIconSmall"],
                Text = "play_for_work",
                TextColor = (Color)Resources["PlainTextColor"],
                VerticalOptions = LayoutOptions.Start,
            };
            var yardsText = new Label
            {
                Margin = new Thickness(0, 2, 0, 0),
                FontSize = (double)Resources["TinyText"],
            };
            yardsText.SetBinding(Label.TextProperty, "Job.YardsEstimatedString");
            yardsText.TextColor = (Color)Resources["PlainTextColor"];
            yardsText.VerticalOptions = LayoutOptions.Start;
            // The unit label is not bound; it takes the yards abbreviation from the localized
            // AppResources, so it changes with the UI culture but not with the job.
            var yardsUnit = new Label
            {
                Margin = new Thickness(2, 2, 0, 0),
                FontSize = (double)Resources["TinyText"],
                Text = AppResources.Abbreviation_Yards,
                TextColor = (Color)Resources["PlainTextColor"],
                VerticalOptions = LayoutOptions.Start,
            };
            var yardsLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { yardsIcon, yardsText, yardsUnit }
            };
            Grid.SetRow(yardsLayout, 0);
            Grid.SetColumn(yardsLayout, 1);

            // The 5-unit top margin separates the address row from the schedule row, which has no
            // vertical margin of its own.
            var addressGrid = new Grid
            {
                Margin = new Thickness(10, 5, 10, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children = { addressLayout, yardsLayout }
            };

            // The order of Children in this StackLayout fixes the top-to-bottom order of the four
            // sections inside the tile.
            var frame = new RSRFrame
            {
                Style = (Style)Resources["JobTile2"],
                Content = new StackLayout
                {
                    Children = { headerGrid, separator, scheduleGrid, addressGrid }
                },
            };

            // The frame is wrapped in a ViewCell because list templates need a Cell as their root,
            // not a bare View.
            return new ViewCell { View = frame };
        }
	}
}
