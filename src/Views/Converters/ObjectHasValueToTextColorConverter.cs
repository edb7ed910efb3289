/*
 * Colors text by whether the bound value has content: NoValueColor when it is null or its ToString
 * is empty, otherwise HasValueColor.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Converters
{
    public class ObjectHasValueToTextColorConverter : IValueConverter
    {
        public Color HasValueColor { get; set; }

        public Color NoValueColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Whitespace counts as content here, so " " gets HasValueColor.
            return string.IsNullOrEmpty(value?.ToString()) ? NoValueColor : HasValueColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
