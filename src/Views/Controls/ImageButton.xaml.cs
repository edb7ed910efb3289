/*
 * A Xamarin.Forms view built in XAML that shows an image and a text label inside a bordered area,
 * and runs a command when tapped. Each public property is backed by a bindable property. Its
 * change callback copies the new value straight onto a named child (Image, TextLabel or Border),
 * so values flow one way, from the bindable store into the visual tree. Command works differently:
 * it rebuilds the view's tap gesture recognizers. The callbacks use the named children that
 * InitializeComponent creates in the constructor.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace RapidServiceRequest.Views.Controls
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ImageButton : ContentView
  {
    /// <summary>
    /// Like the other wrappers here, reads and writes go through the bindable store, so bindings,
    /// styles and the change callback all see the same value.
    /// </summary>
    public string ImageSource
    {
      get { return (string)GetValue(ImageSourceProperty); }
      set { SetValue(ImageSourceProperty, value); }
    }

    public string Text
    {
      get { return (string)GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    public double FontSize
    {
      get { return (double)GetValue(FontSizeProperty); }
      set { SetValue(FontSizeProperty, value); }
    }

    public Color TextColor
    {
      get { return (Color)GetValue(TextColorProperty); }
      set { SetValue(TextColorProperty, value); }
    }

    public Color BorderColor
    {
      get { return (Color)GetValue(BorderColorProperty); }
      set { SetValue(BorderColorProperty, value); }
    }

    public double BorderThickness
    {
      get { return (double)GetValue(BorderThicknessProperty); }
      set { SetValue(BorderThicknessProperty, value); }
    }

    public Color ContentBackgroundColor
    {
      get { return (Color)GetValue(ContentBackgroundColorProperty); }
      set { SetValue(ContentBackgroundColorProperty, value); }
    }

    public ICommand Command
    {
      get { return (ICommand)GetValue(CommandProperty); }
      set { SetValue(CommandProperty, value); }
    }

    public ImageButton()
    {
      // Creates the XAML children and sets the Image, TextLabel and Border fields that every
      // change callback below uses.
      InitializeComponent();
    }

    /// <summary>
    /// The change callback is not raised for the default value, so the Image keeps the source set
    /// in its XAML until a different value is assigned.
    /// </summary>
    public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
        propertyName: "ImageSource",
        returnType: typeof(string),
        declaringType: typeof(IconButton),
        defaultValue: "",
        propertyChanged: ImageSourcePropertyChanged);

    private static void ImageSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
      var ctrl = (ImageButton)bindable;

      // Xamarin's implicit conversion turns the string into an ImageSource: an absolute URI loads
      // from the web, anything else is treated as a file.
      ctrl.Image.Source = (string)newValue;
    }

    public static readonly BindableProperty TextProperty = BindableProperty.Create(
        propertyName: "Text",
        returnType: typeof(string),
        declaringType: typeof(IconButton),
        defaultValue: "",
        propertyChanged: TextPropertyChanged);
    private static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
      var ctrl = (ImageButton)bindable;

      ctrl.TextLabel.Text = (string)newValue;
    }

    /// <summary>
    /// A default of 0.0 is never pushed to the label, so the label keeps its own font size until
    /// FontSize is set.
    /// </summary>
    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
        propertyName: "FontSize",
        returnType: typeof(double),
        declaringType: typeof(IconButton),
        defaultValue: 0.0,
        propertyChanged: FontSizePropertyChanged);
    private static void FontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
      var ctrl = (ImageButton)bindable;

      // The cast needs a double; XAML and bindings convert literals such as "14" to a double
      // first.
      ctrl.TextLabel.FontSize = (double)newValue;
    }

    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
        propertyName: "TextColor",
        returnType: typeof(Color),
        declaringType: typeof(IconButton),
        defaultValue: Color.Transparent,
        propertyChanged: TextColorPropertyChanged);
    private static void TextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
      var ctrl = (ImageButton)bindable;

      ctrl.TextLabel.TextColor = (Color)newValue;
    }

    public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
        propertyName: "BorderColor",
        returnType: typeof(Color),
        declaringType: typeof(IconButton),
        defaultValue: Color.Transparent,
        propertyChanged: BorderColorPropertyChanged);

    private static void BorderColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
      var ctrl = (ImageButton)bindable;

      ctrl.Border.BorderColor = (Color)newValue;
    }

    public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(
        propertyName: "BorderThickness",
        returnType: typeof(double),
        declaringType: typeof(IconButton),
        defaultValue: 0.0,
        propertyChanged: BorderThicknessPropertyChanged);
    private static void BorderThicknessPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
      var ctrl = (ImageButton)bindable;

      // One number gives a uniform Thickness; for example, 2.0 becomes 2 on the left, top, right
      // and bottom.
      ctrl.Border.BorderThickness = new Thickness((double)newValue);
    }

    public static readonly BindableProperty ContentBackgroundColorProperty = BindableProperty.Create(
        propertyName: "ContentBackgroundColor",
        returnType: typeof(Color),
        declaringType: typeof(IconButton),
        defaultValue: Color.Transparent,
        propertyChanged: ContentBackgroundColorPropertyChanged);
    private static void ContentBackgroundColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
      var ctrl = (ImageButton)bindable;

      // The fill goes on Border, not on this view, so it stays inside the drawn border.
      ctrl.Border.BackgroundColor = (Color)newValue;
    }

    public static readonly BindableProperty CommandProperty = BindableProperty.Create(
    propertyName: "Command",
    returnType: typeof(ICommand),
    declaringType: typeof(IconButton),
    defaultValue: null,
    propertyChanged: CommandProperyChanged);

    /// <summary>
    /// Assigning null removes tapping entirely, and assigning a new command replaces the old one
    /// instead of adding a second handler.
    /// </summary>
    private static void CommandProperyChanged(BindableObject bindable, object oldValue, object newValue)
    {
      var ctrl = (ImageButton)bindable;

      // This clears every recognizer on the view, including any attached from elsewhere, not only
      // the one this method adds.
      ctrl.GestureRecognizers.Clear();

      ICommand command = newValue as ICommand;
      if (command == null)
      {
        return;
      }

      // On a tap the recognizer checks CanExecute and then calls Execute. No CommandParameter is
      // set, so both receive null.
      TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer() { Command = newValue as ICommand };
      ctrl.GestureRecognizers.Add(tapGestureRecognizer);
    }
  }
}
