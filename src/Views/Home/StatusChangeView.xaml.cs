/*
 * Displays one job status change as a swipeable card. Setting StatusChange fills a relative-time
 * oval and a formatted label, then colors the frames, label spans, oval and hide button from a
 * style dictionary keyed by status ID. The label comes from a resource template whose
 * {Object.Property} placeholders are replaced with values from the change and wrapped in '/' for
 * the job name or '\' for other values. CreateStatusLabelSpans then cuts the marked text into
 * styled spans. A fully opened swipe or a tap on the remove button raises OnItemRemove with the
 * view itself, and the subscriber does the removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Extensions;

namespace RapidServiceRequest.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatusChangeView : ContentView
    {
        /// <summary>
        /// The handler receives the view itself, so the owner can tell which card to remove.
        /// </summary>
        public delegate void RemoveItem(StatusChangeView view);

        /// <summary>
        /// Every new value runs StatusChangePropertyChanged, which rebuilds the text and colors.
        /// The default is null.
        /// </summary>
        public static readonly BindableProperty StatusChangeProperty =
            BindableProperty.Create("StatusChange", typeof(JobStatusChange), typeof(StatusChangeView), null,
                propertyChanged: StatusChangePropertyChanged);

        public JobStatusChange StatusChange
        {
            get { return (JobStatusChange)GetValue(StatusChangeProperty); }
            set { SetValue(StatusChangeProperty, value); }
        }

        public event RemoveItem OnItemRemove;

        public StatusChangeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null or non-JobStatusChange value is ignored, so the view keeps the text and colors it
        /// already shows.
        /// </summary>
        private static void StatusChangePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            StatusChangeView currentView = (StatusChangeView)bindable;
            JobStatusChange statusChange = newValue as JobStatusChange;
            if (statusChange != null)
            {
                StatusChangeStyle statusStyle = null;

                currentView.ovalText.Text = statusChange.TimeAgo;

                IList<Span> spans = CreateStatusLabelSpans(AppResources.StatusChange, statusChange);
                // A fresh FormattedString is assigned so spans from a previously shown change do
                // not pile up.
                currentView.statusLabel.FormattedText = new FormattedString();
                foreach (Span span in spans)
                {
                    currentView.statusLabel.FormattedText.Spans.Add(span);
                }

                StatusStyleDictionary statusStyles = currentView.Resources["StatusStyleDictionary"] as StatusStyleDictionary;
                statusStyle = statusStyles.FirstOrDefault(p => p.Key == statusChange.StatusID);
                if (statusStyle == null)
                {
                    // Statuses without their own entry fall back to the style under the default key.
                    statusStyle = statusStyles.FirstOrDefault(p => p.Key == (int)JobStatus.Default);
                }
                // If the dictionary has neither a matching entry nor a default entry, the frames,
                // spans and oval keep their current colors.
                if (statusStyle != null)
                {
                    currentView.statusFrame.BackgroundColor = statusStyle.BackgroundColor;
                    currentView.statusFrame.BorderColor = statusStyle.BorderColor;
                    currentView.HideContainer.BackgroundColor = statusStyle.BackgroundColor;
                    currentView.HideContainer.BorderColor = statusStyle.BorderColor;
                    // These locally set span colors take precedence over the TextColor coming from
                    // each span's Style.
                    foreach (var span in currentView.statusLabel.FormattedText.Spans)
                    {
                        span.TextColor = statusStyle.TextColor;
                    }
                    currentView.ovalFrame.BackgroundColor = statusStyle.OvalBackgroundColor;
                    currentView.ovalFrame.BorderColor = statusStyle.OvalBorderColor;
                    currentView.ovalText.TextColor = statusStyle.OvalTextColor;
                    // The button takes the border color only when a border color is set and it
                    // differs from the background, or the background is unset. For example, a
                    // border equal to the background falls to the text color.
                    if (statusStyle.BorderColor != Color.Default &&
                        (statusStyle.BackgroundColor == Color.Default || statusStyle.BorderColor != statusStyle.BackgroundColor))
                    {
                        currentView.HideButton.TextColor = statusStyle.BorderColor;
                    }
                    else
                    {
                        currentView.HideButton.TextColor = statusStyle.TextColor;
                    }
                }
            }
        }

        #region Events

        private void SwipeView_SwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            // A swipe that snaps back closed does nothing. Only one that ends open removes the
            // item.
            if (e.IsOpen)
            {
                OnItemRemove?.Invoke(this);
            }
        }

        private void RemoveButton_Tapped(object sender, EventArgs e)
        {
            OnItemRemove?.Invoke(this);
        }

        #endregion

        /// <summary>
        /// First pass marks substituted values in the template, and second pass scans for the
        /// markers. Example: "{Job.JobName} is now {Change.StatusName}" with values "Pump" and
        /// "Done" becomes "/Pump/ is now \Done\".
        /// </summary>
        private static IList<Span> CreateStatusLabelSpans(string statusLabelStr, JobStatusChange change)
        {
            List<Span> result = new List<Span>();

            foreach (var prop in statusLabelStr.ExtractAllObjectAndProperty())
            {
                object propValue = change.GetPropertyValueOrTypeDefault(prop.Property);
                // A property whose value is null keeps its raw {Object.Property} placeholder in
                // the label text.
                if (propValue != null)
                {
                    if (prop.Property == "JobName")
                        statusLabelStr = statusLabelStr.Replace("{" + prop.Object + "." + prop.Property + "}", $"/{propValue}/");
                    else
                        statusLabelStr = statusLabelStr.Replace("{" + prop.Object + "." + prop.Property + "}", $"\\{propValue}\\");
                }
            }

            for (int i = 0; i < statusLabelStr.Length; )
            {
                int nextJobNamePos = statusLabelStr.IndexOf('/', i);
                int nextBoldPos = statusLabelStr.IndexOf('\\', i);
                // Whichever marker comes first from position i decides the branch. Each branch
                // moves i forward, so the loop always ends.
                if (nextJobNamePos > -1 && (nextJobNamePos < nextBoldPos || nextBoldPos == -1))
                {
                    // The plain text before the marker becomes its own span, which is empty when
                    // the marker sits right at i.
                    var t = new Span
                    {
                        Text = statusLabelStr.Substring(i, nextJobNamePos - i),
                        Style = (Style)RSRApp.Instance.Resources["SCTextStyle"]
                    };
                    result.Add(t);
                    int finishPos = statusLabelStr.IndexOf('/', nextJobNamePos + 1);
                    if (finishPos == -1)
                    {
                        // An opening marker with no closing partner is skipped, and scanning goes
                        // on right after it.
                        i = nextJobNamePos + 1;
                    }
                    else
                    {
                        t = new Span
                        {
                            Text = statusLabelStr.Substring(nextJobNamePos + 1, finishPos - nextJobNamePos - 1),
                            Style = (Style)RSRApp.Instance.Resources["SCJobNameStyle"]
                        };
                        result.Add(t);
                        // Tracing the example: spans "" and "Pump" are added and i becomes 6.
                        // Later " is now " and "Done" are added and i becomes 20, the length,
                        // which ends the loop.
                        i = finishPos + 1;
                    }
                }
                else if (nextBoldPos > -1 && (nextBoldPos < nextJobNamePos || nextJobNamePos == -1))
                {
                    var t = new Span();
                    t.Text = statusLabelStr.Substring(i, nextBoldPos - i);
                    t.Style = (Style)RSRApp.Instance.Resources["SCTextStyle"];
                    result.Add(t);
                    int finishPos = statusLabelStr.IndexOf('\\', nextBoldPos + 1);
                    if (finishPos == -1)
                    {
                        // The same skip applies to an unmatched '\', so its character is left out
                        // of the label.
                        i = nextBoldPos + 1;
                    }
                    else
                    {
                        t = new Span
                        {
                            Text = statusLabelStr.Substring(nextBoldPos + 1, finishPos - nextBoldPos - 1),
                            Style = (Style)RSRApp.Instance.Resources["SCStatusTextStyle"]
                        };
                        result.Add(t);
                        i = finishPos + 1;
                    }
                }
                else
                {
                    // When no markers remain, the rest of the string becomes one plain span.
                    var t = new Span
                    {
                        Text = statusLabelStr.Substring(i, statusLabelStr.Length - i),
                        Style = (Style)RSRApp.Instance.Resources["SCTextStyle"],
                    };
                    result.Add(t);
                    i = statusLabelStr.Length;
                }
            }

            return result;
        }
    }
}
