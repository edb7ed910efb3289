/*
 * Turns a bound enabled flag into an opacity: 1 for true, and 0.5 for false, null or any value
 * that is not a bool.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Converters
{
    /// <summary>
    /// A disabled control is drawn dimmed.
    /// </summary>
    public class BoolEnabledToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? 1d : 0.5d;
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
