/*
 * A content view that shows one text, with the part between the first '[' and the next ']'
 * rendered as a tappable, separately styled span. Setting Text rebuilds up to three spans (before,
 * link, after) into the inner label's formatted text. Changing the command or parameter then
 * updates the tap recognizer on the existing link span. Command, parameter and link style set
 * before Text are stored and applied when the spans are built; a later Text change rebuilds the
 * spans from the current property values.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkLabel : ContentView
    {
        /// <summary>
        /// Changes take effect only on an existing link span; otherwise the value waits until the
        /// next Text change builds one.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create("TappedCommand", typeof(ICommand), typeof(LinkLabel), null, BindingMode.TwoWay, propertyChanged: TappedCommandPropertyChanged);


        public static readonly BindableProperty TappedParameterProperty =
            BindableProperty.Create("TappedParameter", typeof(object), typeof(LinkLabel), null, BindingMode.TwoWay, propertyChanged: TappedParameterPropertyChanged);


        /// <summary>
        /// Brackets in the value mark the link part and are not displayed.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(LinkLabel), null, BindingMode.TwoWay, propertyChanged: TextPropertyChanged);

        public static readonly BindableProperty LinkStyleProperty =
            BindableProperty.Create("LinkStyle", typeof(Style), typeof(LinkLabel), null, BindingMode.TwoWay, propertyChanged: LinkStylePropertyChanged);
        public static readonly BindableProperty LabelStyleProperty =
            BindableProperty.Create("LabelStyle", typeof(Style), typeof(LinkLabel), null, BindingMode.TwoWay, propertyChanged: LabelStylePropertyChanged);


        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }
        public object TappedParameter
        {
            get => GetValue(TappedParameterProperty);
            set => SetValue(TappedParameterProperty, value);
        }

        public Style LinkStyle
        {
            get => (Style)GetValue(LinkStyleProperty);
            set => SetValue(LinkStyleProperty, value);
        }
        public Style LabelStyle
        {
            get => (Style)GetValue(LabelStyleProperty);
            set => SetValue(LabelStyleProperty, value);
        }


        /// <summary>
        /// Spans from the latest Text change; linkSpan stays null when the text has no bracket
        /// pair.
        /// </summary>
        Span startSpan;
        Span linkSpan;
        Span endSpan;

        public LinkLabel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds fresh spans from the current command, parameter and link style, then swaps them
        /// into the label. Any earlier spans and their recognizers are discarded.
        /// </summary>
        static void TextPropertyChanged(BindableObject bindable,
            object oldValue, object newValue)
        {
            LinkLabel c = (LinkLabel)bindable;

            (c.startSpan, c.linkSpan, c.endSpan) = GenerateSpans((string)newValue, c.TappedCommand, c.TappedParameter, c.Style, c.LinkStyle);
            // Reuses an existing formatted string by clearing it, or creates one on first use.
            if (c.textLabel.FormattedText != null)
            {
                c.textLabel.FormattedText.Spans.Clear();
            }
            else
            {
                c.textLabel.FormattedText = new FormattedString();
            }

            if (c.startSpan != null)
                c.textLabel.FormattedText.Spans.Add(c.startSpan);
            if (c.linkSpan != null)
                c.textLabel.FormattedText.Spans.Add(c.linkSpan);
            if (c.endSpan != null)
                c.textLabel.FormattedText.Spans.Add(c.endSpan);
        }

        /// <summary>
        /// A null style is ignored, so the link keeps its previous style; without a link span, the
        /// style is applied only when Text next builds one.
        /// </summary>
        static void LinkStylePropertyChanged(BindableObject bindable,
            object oldValue, object newValue)
        {
            LinkLabel c = (LinkLabel)bindable;

            Style v = (Style)newValue;
            if (v != null)
            {
                if (c.linkSpan != null)
                    c.linkSpan.Style = v;
            }
        }

        /// <summary>
        /// Applies to the whole inner label, not just the non-link spans; null leaves the current
        /// style.
        /// </summary>
        static void LabelStylePropertyChanged(BindableObject bindable,
            object oldValue, object newValue)
        {
            LinkLabel c = (LinkLabel)bindable;

            Style v = (Style)newValue;
            if (v != null)
            {
                c.textLabel.Style = v;
            }
        }

        /// <summary>
        /// Reuses the first gesture recognizer when present, so the span keeps a single recognizer
        /// and the parameter set elsewhere is preserved.
        /// </summary>
        static void TappedCommandPropertyChanged(BindableObject bindable,
            object oldValue, object newValue)
        {
            LinkLabel c = (LinkLabel)bindable;

            if (c.linkSpan == null)
                return;
            if (c.linkSpan.GestureRecognizers.Count == 0)
            {
                c.linkSpan.GestureRecognizers.Add(new TapGestureRecognizer { Command = (ICommand)newValue });
            }
            else
            {
                ((TapGestureRecognizer)c.linkSpan.GestureRecognizers[0]).Command = (ICommand)newValue;
            }
        }
        /// <summary>
        /// Mirrors the command handler, updating only the parameter on the link span's first
        /// recognizer.
        /// </summary>
        static void TappedParameterPropertyChanged(BindableObject bindable,
            object oldValue, object newValue)
        {
            LinkLabel c = (LinkLabel)bindable;

            if (c.linkSpan == null)
                return;
            if (c.linkSpan.GestureRecognizers.Count == 0)
            {
                c.linkSpan.GestureRecognizers.Add(new TapGestureRecognizer { CommandParameter = newValue });
            }
            else
            {
                ((TapGestureRecognizer)c.linkSpan.GestureRecognizers[0]).CommandParameter = newValue;
            }
        }

        /// <summary>
        /// Splits text at the first '[' and the first ']'. For "Read the [terms] now", start=9 and
        /// end=15, giving "Read the ", "terms" and " now".
        /// </summary>
        static (Span startSpan, Span linkSpan, Span endSpan) GenerateSpans(
            string text, ICommand command = null, object cmdParams = null, Style textStyle = null, Style linkStyle = null)
        {
          
            Span startSpan = null;
            Span linkSpan = null;
            Span endSpan = null;

            // Null text yields -1 for both indexes, so it falls to the plain-span branch.
            int start = text?.IndexOf('[') ?? -1;
            int end = text?.IndexOf(']') ?? -1;

            // If the first ']' comes before the first '[', there is no link and the whole text
            // stays one span. "[]" gives an empty link span.
            if (start > -1 && end > -1 && end > start)
            {
                if (start > 0)
                {
                    startSpan = new Span();
                    startSpan.Text = text.Substring(0, start);
                }
                
                linkSpan = new Span();
                linkSpan.Text= text.Substring(start + 1, end - start - 1);               

                linkSpan.GestureRecognizers.Add(new TapGestureRecognizer { Command = command, CommandParameter = cmdParams });
                if (linkStyle != null)
                    linkSpan.Style = linkStyle;
                // The end span exists only when characters follow ']'; likewise the start span
                // needs characters before '['.
                if (end < text.Length - 1)
                {
                    endSpan = new Span();
                    endSpan.Text = text.Substring(end + 1, text.Length - end - 1);
                }
                return (startSpan, linkSpan, endSpan);
            }
            else
            {
                // Without a link, the whole text, brackets included, becomes one plain span with
                // no recognizer.
                return (new Span { Text = text }, null, null);
            }
        }

       

    }
}
