/*
 * Two-way converter between a string list and multi-line text, one entry per line, as used by an
 * editable text box.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace WelnoTra.ProxyPlayground.Converters
{
    public class StringsToMultiLineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not IEnumerable<string> source)
            {
                // Unlike the comma converter, a non-list value gives null here, not an empty
                // string.
                return null;
            }
            return string.Join(Environment.NewLine, source);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not string v || string.IsNullOrEmpty(v))
            {
                return new List<string>();
            }
            // Blank lines are dropped and the entries are trimmed, so "a", a blank line and " b "
            // give the list ["a","b"].
            return v.Split([Environment.NewLine], StringSplitOptions.RemoveEmptyEntries|StringSplitOptions.TrimEntries).ToList();
        }
    }
}
