using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace RapidServiceRequest.Extensions
{
    public static class NumericExtensions
    {
        // Inspired: 
        // https://stackoverflow.com/questions/1248394/what-is-the-easiest-way-to-format-a-decimal-value-to-string-with-up-to-n-decimal
        public static string FormatUpToNDecimalPlaces<T>(this T number, int maxDecimals = 2)
        {
            // The trailing-zero pattern is anchored at the end of the string. With maxDecimals =
            // 0, "100" becomes "1", because the trailing zeros are stripped from the whole number.
            return Regex.Replace(
                string.Format("{0:N" + maxDecimals + "}", number),
                "[" + NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + "]?0+$",
                "");
        }
    }
}
