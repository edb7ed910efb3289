using System;
using System.Globalization;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Converters
{
    /// <summary>
    /// True when the group's selected value (first) is this option (second).
    /// </summary>
    public class IsSelectedConvertor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values != null && values.Length == 2 && values[0] != null && Equals(values[0], values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
