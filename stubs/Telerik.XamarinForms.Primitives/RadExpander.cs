// Stands in for Telerik's RadExpander and ExpanderHeader: a bordered panel showing its Header and, while
// IsExpanded, its Content. Tapping the header (its TapGestureRecognizer, as a renderer delivers a tap)
// toggles IsExpanded unless the header is disabled; the value is set as a renderer sets it, so a OneWay
// binding on IsExpanded stays in place.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    [ContentProperty(nameof(Content))]
    public class RadExpander : TemplatedView
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(ExpanderHeader), typeof(RadExpander));

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(RadExpander));

        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(RadExpander), false);

        /// <summary>
        /// IsAnimationEnabled is stored but read nowhere in this stub, so expanding and collapsing
        /// take effect at once; Telerik's RadExpander animates the change while it is true.
        /// </summary>
        public static readonly BindableProperty IsAnimationEnabledProperty =
            BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(RadExpander), true);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(RadExpander), Color.Default);

        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(RadExpander), default(Thickness));

        readonly RadBorder body;

        public RadExpander()
        {
            var header = new ContentView();
            header.SetBinding(ContentView.ContentProperty, new Binding(nameof(Header), source: this));
            var content = new ContentView();
            content.SetBinding(ContentView.ContentProperty, new Binding(nameof(Content), source: this));
            content.SetBinding(IsVisibleProperty, new Binding(nameof(IsExpanded), source: this));
            body = new RadBorder { Content = new StackLayout { Spacing = 0, Children = { header, content } } };
            body.SetBinding(RadBorder.BorderColorProperty, new Binding(nameof(BorderColor), source: this));
            body.SetBinding(RadBorder.BorderThicknessProperty, new Binding(nameof(BorderThickness), source: this));
            ControlTemplate = new ControlTemplate(() => body);
        }

        public ExpanderHeader Header
        {
            get => (ExpanderHeader)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public bool IsAnimationEnabled
        {
            get => (bool)GetValue(IsAnimationEnabledProperty);
            set => SetValue(IsAnimationEnabledProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Thickness BorderThickness
        {
            get => (Thickness)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        // A template's views do not take the control's BindingContext by themselves.
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetInheritedBindingContext(body, BindingContext);
        }
    }

    public enum ExpandCollapseIndicatorLocation
    {
        Start,
        End
    }

    public class ExpanderHeader : ContentView
    {
        public static readonly BindableProperty IndicatorLocationProperty =
            BindableProperty.Create(nameof(IndicatorLocation), typeof(ExpandCollapseIndicatorLocation), typeof(ExpanderHeader),
                ExpandCollapseIndicatorLocation.Start, propertyChanged: (b, o, n) => ((ExpanderHeader)b).PlaceIndicator());

        public static readonly BindableProperty IndicatorMarginProperty =
            BindableProperty.Create(nameof(IndicatorMargin), typeof(Thickness), typeof(ExpanderHeader), default(Thickness));

        public static readonly BindableProperty IndicatorTextProperty =
            BindableProperty.Create(nameof(IndicatorText), typeof(string), typeof(ExpanderHeader));

        readonly Label indicator = new Label { VerticalOptions = LayoutOptions.Center };

        public ExpanderHeader()
        {
            indicator.SetBinding(Label.TextProperty, new Binding(nameof(IndicatorText), source: this));
            indicator.SetBinding(MarginProperty, new Binding(nameof(IndicatorMargin), source: this));
            PlaceIndicator();
            ControlTemplate = new ControlTemplate(() =>
            {
                var content = new ContentPresenter();
                Grid.SetColumn(content, 1);
                return new Grid
                {
                    ColumnSpacing = 0,
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } },
                    Children = { content, indicator }
                };
            });
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Toggle) });
        }

        public ExpandCollapseIndicatorLocation IndicatorLocation
        {
            get => (ExpandCollapseIndicatorLocation)GetValue(IndicatorLocationProperty);
            set => SetValue(IndicatorLocationProperty, value);
        }

        public Thickness IndicatorMargin
        {
            get => (Thickness)GetValue(IndicatorMarginProperty);
            set => SetValue(IndicatorMarginProperty, value);
        }

        public string IndicatorText
        {
            get => (string)GetValue(IndicatorTextProperty);
            set => SetValue(IndicatorTextProperty, value);
        }

        void PlaceIndicator() => Grid.SetColumn(indicator, IndicatorLocation == ExpandCollapseIndicatorLocation.End ? 2 : 0);

        void Toggle()
        {
            if (!IsEnabled)
                return;
            var element = Parent;
            while (element != null && !(element is RadExpander))
                element = element.Parent;
            if (element is RadExpander expander)
                ((IElementController)expander).SetValueFromRenderer(RadExpander.IsExpandedProperty, !expander.IsExpanded);
        }
    }
}
