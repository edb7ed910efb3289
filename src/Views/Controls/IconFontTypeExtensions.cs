/*
 * Maps each icon font kind to a font family name, and to a size and a padding read from the
 * application resources. Those three values are then applied to a Label or a Span. Each mapping
 * falls back to null, zero size or zero padding for unlisted kinds.
 */
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Controls
{
	public static class IconFontTypeExtensions
	{
		#region Public Methods
		public static void ApplyFontAndRelated(
											this Label label,
											IconFontType fontType)
		{
			label.FontFamily = fontType.ToFontFamily();
			label.FontSize = fontType.ToFontSize();
			label.Padding = fontType.ToPadding();
		}

		public static void ApplyFontAndRelated(
											this Span span,
											IconFontType fontType,
											bool isIgnoreFontSize = false)
		{
			span.FontFamily = fontType.ToFontFamily();

			if (!isIgnoreFontSize)
			{
				span.FontSize = fontType.ToFontSize();
			}

			// A Span has no padding, so padding is imitated with spaces. Each side gets one space
			// plus the padding rounded up, e.g. Left 2.3 gives 1 + 3 = 4 spaces.
			var left = new string(' ', 1 + (int)System.Math.Ceiling(fontType.ToPadding().Left));
			var right = new string(' ', 1 + (int)System.Math.Ceiling(fontType.ToPadding().Right));

			// Trimming removes spaces added by an earlier call, so reapplying a font type replaces
			// the padding instead of stacking it.
			span.Text = left + span.Text.Trim() + right;
		}

		public static string ToFontFamily(
											this IconFontType fontType)
		{
			switch (fontType)
			{
				case IconFontType.Material:
					return "MaterialIcons";

				case IconFontType.AwesomeRegular:
					return "FontAwesomeRegular";

				case IconFontType.AwesomeSolid:
					return "FontAwesomeSolid";

				case IconFontType.AwesomeBrands:
					return "FontAwesomeBrands";

				default:
					return null;
			}
		}

		public static double ToFontSize(
											this IconFontType fontType)
		{
			switch (fontType)
			{
				case IconFontType.Material:
					// The resource must be stored as a double, or this unboxing cast throws.
					return (double)RSRApp.Instance.Resources["ControlIconSizeMaterial"];

				case IconFontType.AwesomeRegular:
				case IconFontType.AwesomeSolid:
				case IconFontType.AwesomeBrands:
					return (double)RSRApp.Instance.Resources["ControlIconSizeAwesome"];

				default:
					return 0D;
			}
		}

		public static Thickness ToPadding(this IconFontType fontType)
		{
			switch (fontType)
			{
				case IconFontType.Material:
					// The resource must hold a Thickness value for this cast to succeed.
					return (Thickness)RSRApp.Instance.Resources["ControlIconPaddingMaterial"];

				case IconFontType.AwesomeRegular:
				case IconFontType.AwesomeSolid:
				case IconFontType.AwesomeBrands:
					return (Thickness)RSRApp.Instance.Resources["ControlIconPaddingAwesome"];

				default:
					return new Thickness(0);
			}
		}
		#endregion
	}
}
