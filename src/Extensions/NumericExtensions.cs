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
            var formatted = string.Format("{0:N" + maxDecimals + "}", number);
            // The trailing-zero pattern is anchored at the end of the string. With maxDecimals =
            // 0 it is not applied, so "100" stays "100" and the whole number keeps its zeros.
            return maxDecimals == 0 ? formatted : Regex.Replace(
                formatted,
                "[" + NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + "]?0+$",
                "");
        }
    }
}
