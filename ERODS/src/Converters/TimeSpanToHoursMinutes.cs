using System;
using System.Globalization;
using System.Windows.Data;

namespace ERODS.Converters
{
    /// <summary>
    /// A day's total time as hours and minutes, whole days counted in the hours, so a full day
    /// shows 24:00.
    /// </summary>
    public class TimeSpanToHoursMinutes : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is TimeSpan time ? $"{(int)time.TotalHours:00}:{time.Minutes:00}" : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
