/*
 * Compares a bound number with the ConverterParameter, reading both as doubles with invariant
 * culture; it returns false when either is null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Converters
{
    /// <summary>
    /// True when the value equals the number given as ConverterParameter.
    /// </summary>
    public class PropertyEqualsNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A string parameter such as "2.5" is parsed, so a value of 2.5 matches it; text that
            // does not parse throws FormatException.
            return value != null && parameter != null
                && System.Convert.ToDouble(value, CultureInfo.InvariantCulture) == System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
