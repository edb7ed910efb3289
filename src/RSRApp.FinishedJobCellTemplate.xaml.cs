/*
 * Builds, in code rather than XAML, a list-cell template that shows one finished job as a tile.
 * The tile has a header grid with the client, the payment status, the jobsite name with warning
 * icons, and the scheduled date and time, then a thin divider, then a five-column grid of
 * duration, travel, yardage and payment figures. Each time the template's factory makes a cell, it
 * builds a fresh view tree and keeps the data-carrying labels in locals while building. Only after
 * that does it bind those labels to the cell's item. Styles, colors and sizes come from the
 * application's resource dictionary by key, and header captions come from AppResources strings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RapidServiceRequest.Views.Controls;
using RapidServiceRequest.Resx;

namespace RapidServiceRequest
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RSRApp : Application
    {
        #region DEFINE DATATEMPLATES

        /// <summary>
        /// Each read of this property returns a new DataTemplate instance, because the getter
        /// constructs one on every access instead of caching it. Code that compares templates by
        /// reference will therefore see two reads as different.
        /// </summary>
        public DataTemplate JobListItemExtra
        {
            // The factory lambda runs once for each cell the list creates, so every cell gets its
            // own frame, grids and labels. Nothing built here is shared between cells, and the
            // bindings below attach to whatever BindingContext the list gives that cell.
            get => new DataTemplate(() =>
            {
                // These locals are filled by the parenthesized assignments inside the initializer
                // below. That lets the whole tree be written as one nested expression while still
                // keeping handles to the labels that need bindings. C# definite assignment is why
                // every SetBinding call comes after the frame is built; moving one above it would
                // not compile.
                Label ClientNameLabel,
                      PaymentStatusLabel,
                      JobsiteTypeIconLabel,
                      JobsiteNameLabel,
                      PowerlineIcon,
                      CodIcon,
                      JobDateLabel,
                      JobTimeLabel,
                      JobDurationMins,
                      TransitTimeMins,
                      JobYardsCompleted,
                      PaymentLineItems,
                      PaymentTotal;

                // Each Resources lookup is an indexer access followed by a cast. A missing key
                // throws KeyNotFoundException and a value of another type throws
                // InvalidCastException, both when a cell is created. For the double casts, the
                // stored value must be a boxed double exactly, since unboxing a boxed int as
                // double also throws.
                RSRFrame frame = new RSRFrame
                {
                    Style = (Style)Resources["JobTile2"],
                    Content = new StackLayout
                    {
                        Children = {
                            new Grid {
                                // The star column takes all the width left over after the Auto
                                // column, which sizes itself to the payment status text. Each of
                                // the three Auto rows is as tall as its tallest child. Children
                                // added with two numbers are placed as column then row, so the
                                // client stack sits at column 0, row 0 and the status stack at
                                // column 1, row 0.
                                Margin = new Thickness(10, 0),
                                ColumnDefinitions = {
                                    new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) },
                                    new ColumnDefinition(){ Width = GridLength.Auto }
                                },
                                RowDefinitions = {
                                    new RowDefinition(){ Height = GridLength.Auto },
                                    new RowDefinition(){ Height = GridLength.Auto },
                                    new RowDefinition(){ Height = GridLength.Auto }
                                },
                                Children = {
                                    // Client - Row 0, Column 0
                                    {
                                        new StackLayout {
                                            // Zero spacing keeps the client icon label and the
                                            // name label flush; any gap between them comes only
                                            // from what their styles set.
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing     = 0,
                                            Children = {
                                                new Label
                                                {
                                                    // This label has no binding, so whatever it shows
                                                    // comes entirely from the ClientIcon style.
                                                    Style = (Style)Resources["ClientIcon"]
                                                },
                                                (ClientNameLabel = new Label
                                                {
                                                    Style = (Style)Resources["ClientName"]
                                                })
                                            }
                                        }, 0, 0
                                    },
                                    // Payment Status - Row 0, Column 1
                                    {
                                        new StackLayout {
                                            // End alignment pushes the status text against the
                                            // right edge of its cell, which only has an effect
                                            // when the Auto column is wider than the text.
                                            Orientation       = StackOrientation.Horizontal,
                                            HorizontalOptions = LayoutOptions.End,
                                            Children = {
                                                (PaymentStatusLabel = new Label
                                                {
                                                    Style = (Style)Resources["JobStatusText"]
                                                })
                                            }
                                        }, 1, 0
                                    },
                                    // Jobsite and warnings - Row 1, Column 0 (Span 2)
                                    {
                                        new StackLayout {
                                            // The trailing 0, 2, 1, 2 uses the Add overload taking
                                            // left, right, top and bottom with exclusive right and
                                            // bottom, so this stack covers columns 0 and 1 of row
                                            // 1. The name label cuts off long names at the tail.
                                            // The powerline and COD icons use fixed colors instead
                                            // of resource colors, so changing resource colors does
                                            // not reach them.
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing     = 0,
                                            Children = {
                                                (JobsiteTypeIconLabel = new Label
                                                {
                                                    Style     = (Style)Resources["JobInfoIconLarge"],
                                                    TextColor = (Color)Resources["ImportantTextColor"]
                                                }),
                                                (JobsiteNameLabel = new Label
                                                {
                                                    Margin        = new Thickness(3, 0, 0, 0),
                                                    FontSize      = (double)Resources["MediumFontText"],
                                                    LineBreakMode = LineBreakMode.TailTruncation,
                                                    TextColor     = (Color)Resources["ImportantTextColor"]
                                                }),
                                                (PowerlineIcon = new Label
                                                {
                                                    Margin    = new Thickness(3, 2, 0, 0),
                                                    Style     = (Style)Resources["JobInfoIconLarge"],
                                                    Text      = "flash_on",
                                                    TextColor = Color.Red
                                                }),
                                                (CodIcon = new Label
                                                {
                                                    Margin    = new Thickness(0),
                                                    Style     = (Style)Resources["JobInfoIconLarge"],
                                                    Text      = "attach_money",
                                                    TextColor = Color.FromHex("#FFA500")
                                                })
                                            }
                                        }, 0, 2, 1, 2
                                    },
                                    // Scheduled date and time - Row 2, Column 0 (Span 2)
                                    {
                                        new StackLayout {
                                            // The trailing 0, 2, 2, 3 makes this stack span
                                            // columns 0 and 1 of row 2, in the same left, right,
                                            // top, bottom form as the jobsite row.
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing     = 0,
                                            Children = {
                                                new Label
                                                {
                                                    // Icon labels like this one carry fixed Text and no
                                                    // binding; only the date and time labels beside them
                                                    // are bound. Because the stack spacing is zero, the
                                                    // date label's margins, 5 before and 4 after, are
                                                    // what separate it from the two icons.
                                                    Style     = (Style)Resources["JobInfoIconLarge"],
                                                    Text      = "today",
                                                    TextColor = (Color)Resources["PlainTextColor"]
                                                },
                                                (JobDateLabel = new Label
                                                {
                                                    Margin    = new Thickness(5, 0, 4, 0),
                                                    FontSize  = (double)Resources["SmallText"],
                                                    TextColor = (Color)Resources["PlainTextColor"]
                                                }),
                                                new Label
                                                {
                                                    Style     = (Style)Resources["JobInfoIconLarge"],
                                                    Text      = "schedule",
                                                    TextColor = (Color)Resources["PlainTextColor"]
                                                },
                                                (JobTimeLabel = new Label
                                                {
                                                    Margin    = new Thickness(4, 0, 0, 0),
                                                    FontSize  = (double)Resources["SmallText"],
                                                    TextColor = (Color)Resources["PlainTextColor"]
                                                })
                                            }
                                        }, 0, 2, 2, 3
                                    }
                                }
                            },
                            new BoxView {
                                Margin        = new Thickness(0, 10),
                                HeightRequest = 1,
                                Opacity       = 0.06,
                                Color         = Color.Black
                            },
                            new Grid {
                                Margin        = new Thickness(10, 0),
                                ColumnSpacing = 4,
                                RowSpacing    = 2,
                                ColumnDefinitions = {
                                    new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) },
                                    new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) },
                                    new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) },
                                    new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) },
                                    new ColumnDefinition(){ Width = GridLength.Auto },
                                },
                                RowDefinitions = {
                                    new RowDefinition(){ Height = GridLength.Auto },
                                    new RowDefinition(){ Height = GridLength.Auto }
                                },
                                Children = {
                                    // Job Duration Header - Row 0, Column 0
                                    {
                                        new StackLayout {
                                            // The figures grid has four equal star columns and a
                                            // final Auto column for the total, with headers in row
                                            // 0 and values in row 1. Star columns split what is
                                            // left after the Auto column and the four column
                                            // spacings of 4. Example: if the grid gets 320 units
                                            // and the total column needs 60, each star column is
                                            // (320 - 60 - 16) / 4 = 61 units wide.
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing     = 0,
                                            Children = {
                                                new Label
                                                {
                                                    // Header captions come from AppResources, so their
                                                    // text follows the resource strings, shown at the
                                                    // TinyText size in PlainTextColor.
                                                    FontSize  = (double)Resources["TinyText"],
                                                    Text      = AppResources.Jobs_OnJobDuration,
                                                    TextColor = (Color)Resources["PlainTextColor"]
                                                }
                                            }
                                        }, 0, 0
                                    },
                                    // Job Duration - Row 1, Column 0
                                    {
                                        new StackLayout {
                                            // Value labels in this grid use ImportantTextColor,
                                            // while their icons and headers use PlainTextColor,
                                            // which sets the figures apart from their captions.
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing     = 0,
                                            Children = {
                                                new Label
                                                {
                                                    // The same icon text and style as the scheduled-time
                                                    // row are reused here for the on-job duration, so
                                                    // both icons render alike.
                                                    Style     = (Style)Resources["JobInfoIconLarge"],
                                                    Text      = "schedule",
                                                    TextColor = (Color)Resources["PlainTextColor"]
                                                },
                                                (JobDurationMins = new Label
                                                {
                                                    Margin    = new Thickness(4, 0, 0, 0),
                                                    FontSize  = (double)Resources["SmallText"],
                                                    TextColor = (Color)Resources["ImportantTextColor"]
                                                })
                                            }
                                        }, 0, 1
                                    },
                                    // Job Travel Header - Row 0, Column 1
                                    {
                                        new StackLayout {
                                            // The travel header shares column 1 with its value
                                            // below it, following the column-then-row placement
                                            // used for every cell in this grid.
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing     = 0,
                                            Children = {
                                                new Label
                                                {
                                                    FontSize  = (double)Resources["TinyText"],
                                                    Text      = AppResources.Jobs_TravelDuration,
                                                    TextColor = (Color)Resources["PlainTextColor"]
                                                }
                                            }
                                        }, 1, 0
                                    },
                                    // Job Travel - Row 1, Column 1
                                    {
                                        new StackLayout {
                                            // The travel value label has a 2-unit left margin,
                                            // narrower than the 4 used by the duration value. That
                                            // margin is its only gap from the icon.
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing     = 0,
                                            Children = {
                                                new Label
                                                {
                                                    Style     = (Style)Resources["JobInfoIconLarge"],
                                                    Text      = "directions_bus",
                                                    TextColor = (Color)Resources["PlainTextColor"]
                                                },
                                                (TransitTimeMins = new Label
                                                {
                                                    Margin    = new Thickness(2, 0, 0, 0),
                                                    FontSize  = (double)Resources["SmallText"],
                                                    TextColor = (Color)Resources["ImportantTextColor"]
                                                })
                                            }
                                        }, 1, 1
                                    },
                                    // Yardage Header - Row 0, Column 2
                                    {
                                        new StackLayout {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing     = 0,
                                            Children = {
                                                new Label
                                                {
                                                    FontSize  = (double)Resources["TinyText"],
                                                    Text      = AppResources.Jobs_Concrete,
                                                    TextColor = (Color)Resources["PlainTextColor"]
                                                }
                                            }
                                        }, 2, 0
                                    },
                                    // Yardage - Row 1, Column 2
                                    {
                                        new StackLayout {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing     = 0,
                                            Children = {
                                                new Label
                                                {
                                                    // In the yardage cell, the gap is a 2-unit right
                                                    // margin on the icon rather than a left margin on
                                                    // the value label, giving the same separation from
                                                    // the other side.
                                                    Margin    = new Thickness(0, 0, 2, 0),
                                                    Style     = (Style)Resources["JobInfoIconLarge"],
                                                    Text      = "play_for_work",
                                                    TextColor = (Color)Resources["PlainTextColor"]
                                                },
                                                (JobYardsCompleted = new Label
                                                {
                                                    FontSize  = (double)Resources["SmallText"],
                                                    TextColor = (Color)Resources["ImportantTextColor"]
                                                })
                                            }
                                        }, 2, 1
                                    },
                                    // Payment Header - Row 0, Column 3
                                    {
                                        new StackLayout {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing     = 0,
                                            Children = {
                                                new Label
                                                {
                                                    FontSize  = (double)Resources["TinyText"],
                                                    Text      = AppResources.Jobs_PaymentLineItems,
                                                    TextColor = (Color)Resources["PlainTextColor"]
                                                }
                                            }
                                        }, 3, 0
                                    },
                                    // Payment Items - Row 1, Column 3
                                    {
                                        new StackLayout {
                                            // The payment cells have no icon, so this value stack
                                            // holds only the bound label.
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing     = 0,
                                            Children = {
                                                (PaymentLineItems = new Label
                                                {
                                                    FontSize  = (double)Resources["SmallText"],
                                                    TextColor = (Color)Resources["ImportantTextColor"]
                                                })
                                            }
                                        }, 3, 1
                                    },
                                    // Payment Total Header - Row 0, Column 4
                                    {
                                        new StackLayout {
                                            // The total sits in the Auto column, whose width is
                                            // the wider of this header and the bound total text.
                                            // That width is taken before the four star columns
                                            // share what remains.
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing     = 0,
                                            Children = {
                                                new Label
                                                {
                                                    FontSize  = (double)Resources["TinyText"],
                                                    Text      = AppResources.Jobs_PaymentTotal,
                                                    TextColor = (Color)Resources["PlainTextColor"]
                                                }
                                            }
                                        }, 4, 0
                                    },
                                    // Payment Total - Row 1, Column 4
                                    {
                                        new StackLayout {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing     = 0,
                                            Children = {
                                                (PaymentTotal = new Label
                                                {
                                                    FontSize  = (double)Resources["SmallText"],
                                                    TextColor = (Color)Resources["ImportantTextColor"]
                                                })
                                            }
                                        }, 4, 1
                                    }
                                }
                            }
                        }
                    }
                };

                // None of these bindings names a source, so each resolves against the
                // BindingContext the list assigns to the cell, which is the item for that row. A
                // dotted path such as Job.ClientName reads the item's Job property and then its
                // ClientName. If any step is null or does not exist, the label keeps its current
                // value instead of throwing.
                ClientNameLabel.SetBinding(
                    Label.TextProperty,
                    new Binding("Job.ClientName")
                );

                // Status text and status color are read from the item itself, not from Job, so the
                // item type must expose PaymentStatus and PaymentStatusColor alongside Job.
                PaymentStatusLabel.SetBinding(
                    Label.TextProperty,
                    new Binding("PaymentStatus")
                );

                // The bound color replaces any TextColor the JobStatusText style sets, because a
                // bound value counts as a local value and takes precedence over style setters.
                PaymentStatusLabel.SetBinding(
                    Label.TextColorProperty,
                    new Binding("PaymentStatusColor")
                );

                // The jobsite type icon takes its padding, font family, size and text all from the
                // item, so different items can draw their icon from different fonts. These bound
                // values override whatever the JobInfoIconLarge style sets for the same
                // properties. The item's values must be of, or convert to, Thickness, string and
                // double respectively.
                JobsiteTypeIconLabel.SetBinding(
                    Label.PaddingProperty,
                    new Binding("JobsiteTypeIconPadding")
                );

                JobsiteTypeIconLabel.SetBinding(
                    Label.FontFamilyProperty,
                    new Binding("JobsiteTypeIconFont")
                );

                JobsiteTypeIconLabel.SetBinding(
                    Label.FontSizeProperty,
                    new Binding("JobsiteTypeIconSize")
                );

                // The icon text is bound last, but binding order does not matter here; each
                // property updates on its own whenever its source value changes.
                JobsiteTypeIconLabel.SetBinding(
                    Label.TextProperty,
                    new Binding("JobsiteTypeIcon")
                );

                JobsiteNameLabel.SetBinding(
                    Label.TextProperty,
                    new Binding("Job.JobsiteName")
                );

                // IsVisible is bound straight to a bool on Job. When it is false, the red icon is
                // hidden and takes no width in the horizontal stack.
                PowerlineIcon.SetBinding(
                    VisualElement.IsVisibleProperty,
                    new Binding("Job.IsPowerlinePresent")
                );

                // The COD icon follows the same rule, shown only when Job.IsCOD is true.
                CodIcon.SetBinding(
                    VisualElement.IsVisibleProperty,
                    new Binding("Job.IsCOD")
                );

                // Date and time arrive as ready-made strings from Job, so any formatting or
                // time-zone handling happens there, not in the cell.
                JobDateLabel.SetBinding(
                    Label.TextProperty,
                    new Binding("Job.JobDateLocalString")
                );

                JobTimeLabel.SetBinding(
                    Label.TextProperty,
                    new Binding("Job.JobTimeLocalString")
                );

                // Duration, travel time and yardage are also pre-formatted strings on Job; the
                // cell does no arithmetic or unit handling of its own.
                JobDurationMins.SetBinding(
                    Label.TextProperty,
                    new Binding("Job.DurationOnJobString")
                );

                TransitTimeMins.SetBinding(
                    Label.TextProperty,
                    new Binding("Job.DurationTraveledString")
                );

                JobYardsCompleted.SetBinding(
                    Label.TextProperty,
                    new Binding("Job.YardsPumpedString")
                );

                // The two payment figures are read from the item rather than from Job. The label
                // shows exactly the text those properties return, with no string format applied in
                // the binding.
                PaymentLineItems.SetBinding(
                    Label.TextProperty,
                    new Binding("PaymentLineItemsRounded")
                );

                PaymentTotal
                    .SetBinding(
                        Label.TextProperty, 
                        new Binding("PaymentTotalRounded")
                    );

                // A ListView template has to produce a Cell, so the frame is wrapped as the
                // ViewCell's view. A new cell and a new tree are made each time the factory runs.
                return new ViewCell { View = frame };
            });
        }
        #endregion
    }
}
