/*
 * Picks the indicator glyph name from a bound flag: expand_less for true, and expand_more for
 * false, null or any value that is not a bool.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Converters
{
    /// <summary>
    /// The expander's indicator glyph (MaterialIcons) for its IsExpanded state.
    /// </summary>
    public class BoolIsExpandedToExpansionIndicator : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? "expand_less" : "expand_more";
        }

        /// <summary>
        /// One-way only: converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
