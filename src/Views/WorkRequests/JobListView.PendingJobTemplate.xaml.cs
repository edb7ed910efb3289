/*
 * Builds the visual row for one pending job in JobListView's list and returns it as a ViewCell.
 * The row is a SwipeView with a delete item on its left side, wrapped around a framed tile. The
 * tile shows client, status, site name, date and time, and the site address with a verification
 * icon. Each label takes its data by binding to the row's binding context. FindResource supplies
 * styles, colours, sizes and the converter, looking in root first and then in the application
 * resources. root must be assigned before LoadDataTemplate runs, because the swipe handler and
 * every resource lookup dereference it.
 */
using RapidServiceRequest.Views.Controls;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.WorkRequests
{
    public partial class JobListView : RSRScreenContentView
    {
        private sealed partial class PendingJobTemplate
        {
            internal object[] parentValues;
            /// <summary>
            /// Owning view: its SwipeEnded handler is attached to every row, and its Resources are
            /// the first place FindResource looks.
            /// </summary>
            internal JobListView root;

            /// <summary>
            /// Builds a new, independent tree on each call, so each list row gets its own controls.
            /// The tree is assembled from the inside out, and the ViewCell is returned as object.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Xamarin.Forms.ViewCell viewCell = new Xamarin.Forms.ViewCell();

                Xamarin.Forms.SwipeView swipeView = new Xamarin.Forms.SwipeView();
                // Rows whose item reports CanDelete as false get a disabled SwipeView, so the
                // delete item cannot be revealed for them.
                swipeView.SetBinding(VisualElement.IsEnabledProperty, "CanDelete");
                // Every row subscribes the same handler on root, so that one method receives
                // swipe-end events from all pending-job rows.
                swipeView.SwipeEnded += root.PendingJobSwipeView_SwipeEnded;

                // Swipe-to-delete item
                Xamarin.Forms.SwipeItems pendingJobSwipeItems = new Xamarin.Forms.SwipeItems();
                // After the delete item is invoked, the swipe stays open instead of snapping
                // closed, so the item remains visible until something else closes it.
                pendingJobSwipeItems.SwipeBehaviorOnInvoked = SwipeBehaviorOnInvoked.RemainOpen;

                RapidServiceRequest.Views.Controls.RSRSwipeItemView deleteItem = new RapidServiceRequest.Views.Controls.RSRSwipeItemView();
                // The invoked action is taken from the row item's own
                // DeletePendingJobTappedFunction property, so each item supplies its own delete
                // behaviour.
                deleteItem.SetBinding(RSRSwipeItemView.AsyncInvokeFunctionProperty, "DeletePendingJobTappedFunction");
                // Binding to "." passes the whole row item as the parameter, so the function
                // receives the exact job that was swiped.
                deleteItem.SetBinding(RSRSwipeItemView.InvokeFunctionParameterProperty, new Binding("."));

                Xamarin.Forms.Frame deleteFrame = new Xamarin.Forms.Frame();
                deleteFrame.Style = (Style)FindResource("ListItemSlider");

                RapidServiceRequest.Views.Controls.IconInCircle icon = new RapidServiceRequest.Views.Controls.IconInCircle();
                icon.HorizontalOptions = LayoutOptions.Start;
                // The literal "delete" is the icon name that the IconInCircle control displays.
                icon.SetValue(UIControlWithIcon.IconProperty, "delete");
                icon.Style = (Style)FindResource("LargeRedCircleRedIcon");

                deleteFrame.Content = icon;
                deleteItem.Content = deleteFrame;
                pendingJobSwipeItems.Add(deleteItem);
                // Attaching to LeftItems means the delete item is revealed from the left edge of
                // the row.
                swipeView.LeftItems = pendingJobSwipeItems;

                // Job tile
                Xamarin.Forms.Grid _ContentGrid0 = new Xamarin.Forms.Grid();
                // The single-cell outer grid holds only this frame, which carries the tile's look
                // through the JobTile2 style.
                RapidServiceRequest.Views.Controls.RSRFrame jobTileFrame = new RapidServiceRequest.Views.Controls.RSRFrame();
                jobTileFrame.Style = (Style)FindResource("JobTile2");
                Xamarin.Forms.StackLayout jobTileStack = new Xamarin.Forms.StackLayout();

                // Client and status
                Xamarin.Forms.Grid __ChildJobTileGrid0 = new Xamarin.Forms.Grid();
                __ChildJobTileGrid0.Margin = new Thickness(10, 0);
                // Column 0 stretches for the client name and column 1 sizes to the status. Row 0
                // holds both of these, and row 1 holds the site name.
                __ChildJobTileGrid0.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                __ChildJobTileGrid0.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                __ChildJobTileGrid0.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                __ChildJobTileGrid0.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                Xamarin.Forms.StackLayout __StackLayout_1 = new Xamarin.Forms.StackLayout();
                Grid.SetRow(__StackLayout_1, 0);
                Grid.SetColumn(__StackLayout_1, 0);
                __StackLayout_1.Orientation = StackOrientation.Horizontal;
                // Zero spacing keeps the client icon and the client name directly adjacent.
                __StackLayout_1.Spacing = 0;

                Xamarin.Forms.Label __ChildJobTileLabel0 = new Xamarin.Forms.Label();
                __ChildJobTileLabel0.Style = (Style)FindResource("ClientIcon");
                __StackLayout_1.Children.Add(__ChildJobTileLabel0);

                Xamarin.Forms.Label __ChildJobTileLabel1 = new Xamarin.Forms.Label();
                __ChildJobTileLabel1.Style = (Style)FindResource("ClientName");
                __ChildJobTileLabel1.SetBinding(Label.TextProperty, "ClientName");
                __StackLayout_1.Children.Add(__ChildJobTileLabel1);
                __ChildJobTileGrid0.Children.Add(__StackLayout_1);

                Xamarin.Forms.StackLayout __ChildJobTileStackLayout0 = new Xamarin.Forms.StackLayout();
                Grid.SetRow(__ChildJobTileStackLayout0, 0);
                Grid.SetColumn(__ChildJobTileStackLayout0, 1);
                // End alignment pushes the status text and icon to the right edge of the
                // auto-sized column.
                __ChildJobTileStackLayout0.HorizontalOptions = LayoutOptions.End;
                __ChildJobTileStackLayout0.Orientation = StackOrientation.Horizontal;

                Xamarin.Forms.Label __ChildJobTileLabel2 = new Xamarin.Forms.Label();
                __ChildJobTileLabel2.Style = (Style)FindResource("JobStatusText");
                __ChildJobTileLabel2.SetBinding(Label.TextProperty, "JobStatusName");
                // The text and the icon share JobStatusColor, so both change colour together when
                // the status changes.
                __ChildJobTileLabel2.SetBinding(Label.TextColorProperty, "JobStatusColor");
                __ChildJobTileStackLayout0.Children.Add(__ChildJobTileLabel2);

                Xamarin.Forms.Label __ChildJobTileLabel3 = new Xamarin.Forms.Label();
                // Padding, font family, size, text and colour of the status icon all come from the
                // item, so each status can use a different icon font and size. In Xamarin.Forms
                // these bindings outrank the JobInfoIconSmall style set below, even though the
                // style is assigned afterwards.
                __ChildJobTileLabel3.SetBinding(Label.PaddingProperty, "JobStatusIconPadding");
                __ChildJobTileLabel3.SetBinding(Label.FontFamilyProperty, "JobStatusIconFont");
                __ChildJobTileLabel3.SetBinding(Label.FontSizeProperty, "JobStatusIconSize");
                __ChildJobTileLabel3.Style = (Style)FindResource("JobInfoIconSmall");
                __ChildJobTileLabel3.SetBinding(Label.TextProperty, "JobStatusIcon");
                __ChildJobTileLabel3.SetBinding(Label.TextColorProperty, "JobStatusColor");
                __ChildJobTileStackLayout0.Children.Add(__ChildJobTileLabel3);
                __ChildJobTileGrid0.Children.Add(__ChildJobTileStackLayout0);

                Xamarin.Forms.StackLayout __ChildJobTileStackLayout1 = new Xamarin.Forms.StackLayout();
                Grid.SetRow(__ChildJobTileStackLayout1, 1);
                Grid.SetColumn(__ChildJobTileStackLayout1, 0);
                // Spanning both columns gives the site name the full tile width, and tail
                // truncation cuts it with an ellipsis when it is too long.
                Grid.SetColumnSpan(__ChildJobTileStackLayout1, 2);
                __ChildJobTileStackLayout1.Orientation = StackOrientation.Horizontal;
                __ChildJobTileStackLayout1.Spacing = 0;

                Xamarin.Forms.Label __ChildJobTileLabel4 = new Xamarin.Forms.Label();
                __ChildJobTileLabel4.Margin = new Thickness(3, 0, 0, 0);
                // This is an unboxing cast, so a missing MediumFontText resource makes
                // FindResource return null and throws here. The (Color) casts below behave the
                // same way, whereas (Style) casts of null simply leave the style unset.
                __ChildJobTileLabel4.FontSize = (double)FindResource("MediumFontText");
                __ChildJobTileLabel4.LineBreakMode = LineBreakMode.TailTruncation;
                __ChildJobTileLabel4.SetBinding(Label.TextProperty, "SiteName");
                __ChildJobTileLabel4.TextColor = (Color)FindResource("ImportantTextColor");
                __ChildJobTileStackLayout1.Children.Add(__ChildJobTileLabel4);
                __ChildJobTileGrid0.Children.Add(__ChildJobTileStackLayout1);
                jobTileStack.Children.Add(__ChildJobTileGrid0);

                Xamarin.Forms.BoxView __ChildJobTileBoxView0 = new Xamarin.Forms.BoxView();
                // Horizontal rule between the header and the details: 1 unit high, black at 6%
                // opacity, with 10 units of space above and below.
                __ChildJobTileBoxView0.Margin = new Thickness(0, 10);
                __ChildJobTileBoxView0.HeightRequest = 1;
                __ChildJobTileBoxView0.Opacity = 0.06;
                __ChildJobTileBoxView0.Color = Color.Black;
                jobTileStack.Children.Add(__ChildJobTileBoxView0);

                // Date and time
                Xamarin.Forms.Grid _ContentJobTileGrid0 = new Xamarin.Forms.Grid();
                _ContentJobTileGrid0.Margin = new Thickness(10, 0);
                // Column 0 is auto-sized and holds the whole date and time strip. The star column
                // 1 only absorbs the leftover width.
                _ContentJobTileGrid0.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                _ContentJobTileGrid0.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                _ContentJobTileGrid0.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                Xamarin.Forms.StackLayout __ChildContentChildJobTileStackLayout0 = new Xamarin.Forms.StackLayout();
                Grid.SetRow(__ChildContentChildJobTileStackLayout0, 0);
                Grid.SetColumn(__ChildContentChildJobTileStackLayout0, 0);
                __ChildContentChildJobTileStackLayout0.Orientation = StackOrientation.Horizontal;
                __ChildContentChildJobTileStackLayout0.Spacing = 0;

                Xamarin.Forms.Label __ChildContentChildJobTileLabel0 = new Xamarin.Forms.Label();
                __ChildContentChildJobTileLabel0.Style = (Style)FindResource("JobInfoIconLarge");
                // The literal "today" is shown as a glyph through the JobInfoIconLarge style.
                // "schedule" and "room" below work the same way.
                __ChildContentChildJobTileLabel0.Text = "today";
                __ChildContentChildJobTileLabel0.TextColor = (Color)FindResource("PlainTextColor");
                __ChildContentChildJobTileStackLayout0.Children.Add(__ChildContentChildJobTileLabel0);

                Xamarin.Forms.Label __ChildContentChildJobTileLabel1 = new Xamarin.Forms.Label();
                __ChildContentChildJobTileLabel1.Margin = new Thickness(5, 0, 4, 0);
                __ChildContentChildJobTileLabel1.FontSize = (double)FindResource("SmallText");
                // Margins 5 and 4 on either side of the date separate it from the calendar glyph
                // before it and the clock glyph after it.
                __ChildContentChildJobTileLabel1.SetBinding(Label.TextProperty, "JobDateLocalString");
                __ChildContentChildJobTileLabel1.TextColor = (Color)FindResource("PlainTextColor");
                __ChildContentChildJobTileStackLayout0.Children.Add(__ChildContentChildJobTileLabel1);

                Xamarin.Forms.Label __ChildContentChildJobTileLabel2 = new Xamarin.Forms.Label();
                __ChildContentChildJobTileLabel2.Style = (Style)FindResource("JobInfoIconLarge");
                __ChildContentChildJobTileLabel2.Text = "schedule";
                __ChildContentChildJobTileLabel2.TextColor = (Color)FindResource("PlainTextColor");
                __ChildContentChildJobTileStackLayout0.Children.Add(__ChildContentChildJobTileLabel2);

                Xamarin.Forms.Label __ChildContentChildJobTileLabel3 = new Xamarin.Forms.Label();
                __ChildContentChildJobTileLabel3.Margin = new Thickness(4, 0, 0, 0);
                __ChildContentChildJobTileLabel3.FontSize = (double)FindResource("SmallText");
                __ChildContentChildJobTileLabel3.SetBinding(Label.TextProperty, "JobTimeLocalString");
                __ChildContentChildJobTileLabel3.TextColor = (Color)FindResource("PlainTextColor");
                __ChildContentChildJobTileStackLayout0.Children.Add(__ChildContentChildJobTileLabel3);
                _ContentJobTileGrid0.Children.Add(__ChildContentChildJobTileStackLayout0);
                jobTileStack.Children.Add(_ContentJobTileGrid0);

                // Site address
                Xamarin.Forms.Grid _jobLocationGrid0 = new Xamarin.Forms.Grid();
                // The top margin of 5 separates the address row from the date row above it, while
                // the left and right margins of 10 match the rows above.
                _jobLocationGrid0.Margin = new Thickness(10, 5, 10, 0);
                _jobLocationGrid0.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                _jobLocationGrid0.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                _jobLocationGrid0.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                Xamarin.Forms.StackLayout __ContentJobTileStackLayout0 = new Xamarin.Forms.StackLayout();
                Grid.SetRow(__ContentJobTileStackLayout0, 0);
                Grid.SetColumn(__ContentJobTileStackLayout0, 0);
                __ContentJobTileStackLayout0.Orientation = StackOrientation.Horizontal;

                Xamarin.Forms.Label __ContentJobTileLabel0 = new Xamarin.Forms.Label();
                __ContentJobTileLabel0.Margin = new Thickness(2, 1, 1, 0);
                __ContentJobTileLabel0.Style = (Style)FindResource("JobInfoIconSmall");
                __ContentJobTileLabel0.Text = "room";
                __ContentJobTileLabel0.TextColor = (Color)FindResource("PlainTextColor");
                // Top alignment keeps the pin glyph level with the first line of the address
                // rather than centred on it.
                __ContentJobTileLabel0.VerticalOptions = LayoutOptions.Start;
                __ContentJobTileStackLayout0.Children.Add(__ContentJobTileLabel0);

                Xamarin.Forms.Label __ContentJobTileLabel1 = new Xamarin.Forms.Label();
                // The size is fixed at 14 here, unlike the other text sizes, which come from
                // resources.
                __ContentJobTileLabel1.FontSize = 14;
                __ContentJobTileLabel1.LineBreakMode = LineBreakMode.TailTruncation;
                __ContentJobTileLabel1.SetBinding(Label.TextProperty, "SiteAddress");
                __ContentJobTileLabel1.TextColor = (Color)FindResource("PlainTextColor");
                __ContentJobTileLabel1.VerticalOptions = LayoutOptions.Start;
                __ContentJobTileStackLayout0.Children.Add(__ContentJobTileLabel1);

                Xamarin.Forms.Label __siteVerify0 = new Xamarin.Forms.Label();
                __siteVerify0.Margin = new Thickness(0, 1, 0, 0);
                // Negative horizontal padding of -1 pulls the verification glyph one unit closer
                // on each side.
                __siteVerify0.Padding = new Thickness(-1, 0);
                __siteVerify0.Style = (Style)FindResource("JobInfoIconSmall");
                __siteVerify0.SetBinding(Label.TextProperty, "SiteVerifyIcon");
                // The glyph text comes from SiteVerifyIcon. Its colour is derived from
                // SiteIsVerified through the IsVerifiedColorConverter resource, so verified and
                // unverified sites are coloured differently.
                __siteVerify0.SetBinding(Label.TextColorProperty, new Binding("SiteIsVerified", converter: (IValueConverter)FindResource("IsVerifiedColorConverter")));
                __siteVerify0.VerticalOptions = LayoutOptions.Start;
                __ContentJobTileStackLayout0.Children.Add(__siteVerify0);
                _jobLocationGrid0.Children.Add(__ContentJobTileStackLayout0);
                jobTileStack.Children.Add(_jobLocationGrid0);

                jobTileFrame.Content = jobTileStack;
                _ContentGrid0.Children.Add(jobTileFrame);
                swipeView.Content = _ContentGrid0;
                viewCell.View = swipeView;
                return viewCell;
            }

            /// <summary>
            /// Resolves a resource key with view-level values taking precedence. If "JobTile2"
            /// exists both in root.Resources and in the application resources, root's value is
            /// returned. If neither holds the key, null is returned.
            /// </summary>
            private object FindResource(string key)
            {
                object value;
                // The null check on Resources lets a view with no resource dictionary fall through
                // to the application lookup.
                if (root.Resources != null && root.Resources.TryGetValue(key, out value))
                {
                    return value;
                }
                // This step is skipped when there is no current Application, leaving null as the
                // result.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                {
                    return value;
                }
                return null;
            }
        }
    }
}
