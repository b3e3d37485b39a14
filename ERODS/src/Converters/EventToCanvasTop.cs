/*
 * Places an event marker vertically on a duty-status chart. Convert finds the status in force at
 * the time in values[0], using the (start, end, status) periods in values[1], and turns it into a
 * row offset centred by half of values[2].
 */
using LANMEMEX.ELD.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace ERODS.Converters
{
    public class EventToCanvasTop : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays 1 when values[0] or values[1] has the wrong type, so the first row is used.
            var dutyStatus = 1;
            if (values[0] is System.DateTimeOffset && values[1] is IEnumerable<Tuple<System.DateTimeOffset, System.DateTimeOffset, DutyStatus>>)
            {
                var eventTime = (System.DateTimeOffset)values[0];
                var dutyPeriods = (IEnumerable<Tuple<System.DateTimeOffset, System.DateTimeOffset, DutyStatus>>)values[1];
                dutyStatus = dutyPeriods.Where(x => x.Item1 <= eventTime && x.Item2 > eventTime).OrderBy(x => x.Item1).Select(x => (int)x.Item3).FirstOrDefault();
                // Zero comes when no period covers the event time, or that period's own status is
                // 0. The earliest period's status is used instead, and an empty list still gives
                // zero.
                if (dutyStatus == 0)
                {
                    dutyStatus = dutyPeriods.OrderBy(x => x.Item1).Select(x => (int)x.Item3).FirstOrDefault();
                }
            }
            // The row line is 48 + (status - 1) * 60, as in the point-collection converter; e.g.
            // status 2 with values[2] = 10 gives -12 + 120 - 5 = 103.
            return -12.0 + (dutyStatus * 60.0) - ((double)values[2] / 2.0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
