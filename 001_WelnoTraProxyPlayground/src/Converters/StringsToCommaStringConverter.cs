/*
 * Joins a sequence of strings into one comma-separated line for display, for example {"a","b"}
 * gives "a, b".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace WelnoTra.ProxyPlayground.Converters
{
    public class StringsToCommaStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, or any value that is not a string sequence, shows as an empty string rather
            // than failing the binding.
            if (value is not IEnumerable<string> source)
            {
                return string.Empty;
            }
            return string.Join(", ", source);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
