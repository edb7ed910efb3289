/*
 * Returns whether a bound number, read as a double with invariant culture, is strictly greater
 * than MinValue; null gives false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Converters
{
    public class PropertyGreaterThanNumberConverter : IValueConverter
    {
        /// <summary>
        /// Defaults to 0, so when left unset the converter tests for values above zero.
        /// </summary>
        public double MinValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && System.Convert.ToDouble(value, CultureInfo.InvariantCulture) > MinValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
