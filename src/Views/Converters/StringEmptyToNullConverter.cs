using System;
using System.Globalization;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Converters
{
    /// <summary>
    /// Both ways: an empty text becomes null, so a cleared entry leaves no "" behind.
    /// </summary>
    public class StringEmptyToNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string s && s.Length == 0 ? null : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string s && s.Length == 0 ? null : value;
        }
    }
}
