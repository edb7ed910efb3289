using System;
using System.Globalization;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Converters
{
    /// <summary>
    /// The text between the minimum and maximum equipment sizes: a dash when there is a maximum.
    /// </summary>
    public class EquipmentSeparatorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrWhiteSpace(value?.ToString()) ? string.Empty : " - ";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
