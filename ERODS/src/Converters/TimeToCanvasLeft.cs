using System;
using System.Globalization;
using System.Windows.Data;

namespace ERODS.Converters
{
    /// <summary>
    /// Places a time on the day's chart: values are the time, the day start and the chart width,
    /// and with an end time as fourth value it gives the width of the span instead.
    /// </summary>
    public class TimeToCanvasLeft : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[0] is DateTimeOffset time) || !(values[1] is DateTimeOffset dayStart))
                return 0.0;
            var width = System.Convert.ToDouble(values[2]);
            if (values.Length > 3 && values[3] is DateTimeOffset end)
                return width * (end - time).TotalSeconds / 86400.0;
            return width * (time - dayStart).TotalSeconds / 86400.0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
