using System;
using System.Globalization;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Converters
{
    /// <summary>
    /// A time field's DateTime value to the picker's TimeSpan and back (today at that time).
    /// </summary>
    public class RadTimePickerValueToDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime dateTime ? dateTime.TimeOfDay : (TimeSpan?)null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is TimeSpan time ? DateTime.Today + time : (DateTime?)null;
        }
    }
}
