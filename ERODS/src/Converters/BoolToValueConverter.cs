using System;
using System.Globalization;
using System.Windows.Data;

namespace ERODS.Converters
{
    /// <summary>
    /// Maps true to TrueValue and anything else to FalseValue; back, TrueValue gives true.
    /// </summary>
    public class BoolToValueConverter<T> : IValueConverter
    {
        public T TrueValue { get; set; }

        public T FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, TrueValue);
        }
    }
}
