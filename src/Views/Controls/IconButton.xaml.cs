/*
 * A tappable control that shows an icon glyph beside text inside a bordered container built by the
 * XAML part. Each bindable property has a static change handler that copies the new value into the
 * named child views (IconLabel, TextLabel or Border); the properties hold no other logic. Setting
 * IconType restyles the icon label through the font-type extensions, and setting Command swaps a
 * tap recognizer on the control itself.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Controls
{
	public partial class IconButton : ContentView
	{
		#region Properties
		/// <summary>
		/// Glyph string shown by IconLabel. Like every property here it defaults to two-way
		/// binding, so a bound source also receives values written to the control.
		/// </summary>
		public static readonly BindableProperty IconProperty = BindableProperty.Create(
											nameof(Icon),
											typeof(string),
											typeof(IconButton),
											string.Empty,
											BindingMode.TwoWay,
											propertyChanged: IconPropertyChanged);

		/// <summary>
		/// Change handlers run only when a value differs from the current one, so the Material
		/// default alone never calls ApplyFontAndRelated on IconLabel. The label keeps its XAML
		/// styling until IconType is set to another value.
		/// </summary>
		public static readonly BindableProperty IconTypeProperty = BindableProperty.Create(
											nameof(IconType),
											typeof(IconFontType),
											typeof(IconButton),
											IconFontType.Material,
											BindingMode.TwoWay,
											propertyChanged: IconTypePropertyChanged);

		public static readonly BindableProperty TextProperty = BindableProperty.Create(
											nameof(Text),
											typeof(string),
											typeof(IconButton),
											string.Empty,
											BindingMode.TwoWay,
											propertyChanged: TextPropertyChanged);

		/// <summary>
		/// Zero matches the default, so the labels keep their XAML font sizes until a different
		/// size is set.
		/// </summary>
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
											nameof(FontSize),
											typeof(double),
											typeof(IconButton),
											0D,
											BindingMode.TwoWay,
											propertyChanged: FontSizePropertyChanged);

		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
											nameof(TextColor),
											typeof(Color),
											typeof(IconButton),
											defaultValue: Color.Transparent,
											BindingMode.TwoWay,
											propertyChanged: TextColorPropertyChanged);

		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
											nameof(BorderColor),
											typeof(Color),
											typeof(IconButton),
											defaultValue: Color.Transparent,
											BindingMode.TwoWay,
											propertyChanged: BorderColorPropertyChanged);

		public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(
											nameof(BorderThickness),
											typeof(double),
											typeof(IconButton),
											0D,
											BindingMode.TwoWay,
											propertyChanged: BorderThicknessPropertyChanged);

		public static readonly BindableProperty ContentBackgroundColorProperty = BindableProperty.Create(
											nameof(ContentBackgroundColor),
											typeof(Color),
											typeof(IconButton),
											defaultValue: Color.Transparent,
											BindingMode.TwoWay,
											propertyChanged: ContentBackgroundColorPropertyChanged);

		/// <summary>
		/// Null by default, so no tap recognizer exists until a command is assigned.
		/// </summary>
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(
											nameof(Command),
											typeof(ICommand),
											typeof(IconButton),
											null,
											BindingMode.TwoWay,
											propertyChanged: CommandProperyChanged);

		/// <summary>
		/// The default of 20 is not pushed into Border either; only a change to another value
		/// reaches it.
		/// </summary>
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(
											nameof(CornerRadius),
											typeof(int),
											typeof(IconButton),
											20,
											BindingMode.TwoWay,
											propertyChanged: CornerRadiusPropertyChanged);

		public string Icon
		{
			get => (string)GetValue(IconProperty);
			set => SetValue(IconProperty, value);
		}

		public IconFontType IconType
		{
			get => (IconFontType)GetValue(IconTypeProperty);
			set => SetValue(IconTypeProperty, value);
		}

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public double FontSize
		{
			get => (double)GetValue(FontSizeProperty);
			set => SetValue(FontSizeProperty, value);
		}

		public Color TextColor
		{
			get => (Color)GetValue(TextColorProperty);
			set => SetValue(TextColorProperty, value);
		}

		public Color BorderColor
		{
			get => (Color)GetValue(BorderColorProperty);
			set => SetValue(BorderColorProperty, value);
		}

		public double BorderThickness
		{
			get => (double)GetValue(BorderThicknessProperty);
			set => SetValue(BorderThicknessProperty, value);
		}

		public Color ContentBackgroundColor
		{
			get => (Color)GetValue(ContentBackgroundColorProperty);
			set => SetValue(ContentBackgroundColorProperty, value);
		}

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public int CornerRadius
		{
			get => (int)GetValue(CornerRadiusProperty);
			set => SetValue(CornerRadiusProperty, value);
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Builds IconLabel, TextLabel and Border from the XAML. Every handler below dereferences
		/// those fields, so this must run before any property can change.
		/// </summary>
		public IconButton()
		{
			InitializeComponent();
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// The cast is valid because each property is registered with IconButton as its declaring
		/// type.
		/// </summary>
		private static void IconPropertyChanged(
											BindableObject bindable,
											object oldValue,
											object newValue)
		{
			var iconButton = (IconButton)bindable;

			iconButton.IconLabel.Text = (string)newValue;
		}

		private static void IconTypePropertyChanged(
											BindableObject bindable,
											object oldValue,
											object newValue)
		{
			var iconButton = (IconButton)bindable;

			var iconType = (IconFontType)newValue;

			// This also overwrites IconLabel.FontSize, so whichever of IconType and FontSize
			// changes last decides the icon's size.
			iconButton.IconLabel.ApplyFontAndRelated(iconType);
		}

		private static void TextPropertyChanged(
											BindableObject bindable,
											object oldValue,
											object newValue)
		{
			var iconButton = (IconButton)bindable;

			iconButton.TextLabel.Text = (string)newValue;
		}

		private static void FontSizePropertyChanged(
											BindableObject bindable,
											object oldValue,
											object newValue)
		{
			var iconButton = (IconButton)bindable;

			// One size drives both labels; IconType writes IconLabel.FontSize as well.
			iconButton.TextLabel.FontSize = (double)newValue;
			iconButton.IconLabel.FontSize = (double)newValue;
		}

		private static void TextColorPropertyChanged(
											BindableObject bindable,
											object oldValue,
											object newValue)
		{
			var iconButton = (IconButton)bindable;

			// A single colour recolours icon and text alike.
			iconButton.TextLabel.TextColor = (Color)newValue;
			iconButton.IconLabel.TextColor = (Color)newValue;
		}

		private static void BorderColorPropertyChanged(
											BindableObject bindable,
											object oldValue,
											object newValue)
		{
			var iconButton = (IconButton)bindable;

			iconButton.Border.BorderColor = (Color)newValue;
		}

		private static void BorderThicknessPropertyChanged(
											BindableObject bindable,
											object oldValue,
											object newValue)
		{
			var iconButton = (IconButton)bindable;

			// The one double becomes a uniform Thickness, e.g. 1.5 gives Left, Top, Right and
			// Bottom of 1.5.
			iconButton.Border.BorderThickness = new Thickness((double)newValue);
		}

		private static void ContentBackgroundColorPropertyChanged(
											BindableObject bindable,
											object oldValue,
											object newValue)
		{
			var iconButton = (IconButton)bindable;

			// Painted on Border rather than on the control, so the control's own BackgroundColor
			// stays independent.
			iconButton.Border.BackgroundColor = (Color)newValue;
		}

		private static void CornerRadiusPropertyChanged(
											BindableObject bindable,
											object oldValue,
											object newValue)
		{
			var iconButton = (IconButton)bindable;

			// The int widens to a uniform Thickness, e.g. 20 sets all four sides to 20.
			iconButton.Border.CornerRadius = new Thickness((int)newValue);
		}

		private static void CommandProperyChanged(
											BindableObject bindable,
											object oldValue,
											object newValue)
		{
			var iconButton = (IconButton)bindable;

			// A soft cast, so a null value reaches the early return below instead of throwing.
			var command = newValue as ICommand;

			// Clearing first means replacing Command leaves only the new recognizer, and setting
			// it to null leaves none.
			iconButton.GestureRecognizers.Clear();

			if (command == null)
				return;

			// Attached to the control itself rather than a child, so the tap target is the whole
			// ContentView.
			var tgr = new TapGestureRecognizer
			{
				Command = command
			};

			iconButton.GestureRecognizers.Add(tgr);
		}
		#endregion
	}
}
