using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Converters
{
    /// <summary>
    /// The parameter is the layout whose BindableLayout items hold the value; false only for its last item.
    /// </summary>
    public class NotLastItemToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var items = parameter is BindableObject layout ? BindableLayout.GetItemsSource(layout) : null;
            return items == null || !Equals(items.Cast<object>().LastOrDefault(), value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
