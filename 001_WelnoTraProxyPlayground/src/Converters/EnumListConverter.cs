using System;
using System.Globalization;
using System.Windows.Data;

namespace WelnoTra.ProxyPlayground.Converters
{
    /// <summary>
    /// Gives the values of enum T, whatever is bound, to fill a ComboBox's ItemsSource.
    /// </summary>
    public class EnumListConverter<T> : IValueConverter
        where T : struct, Enum
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Enum.GetValues<T>();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
