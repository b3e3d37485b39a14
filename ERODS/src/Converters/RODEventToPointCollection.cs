/*
 * Builds polyline points for a duty-status chart, turning each (start, end, status) period in
 * values[2] into a flat two-point segment on its status row. X is the period's offset from the
 * chart start in values[1], taken as a fraction of a day and scaled by values[0]. Y is 48 +
 * (status - 1) * 60. Input of the wrong type gives an empty collection, so nothing is drawn.
 */
using LANMEMEX.ELD.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ERODS.Converters
{
    public class RODEventToPointCollection : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[2] is IEnumerable<Tuple<System.DateTimeOffset, System.DateTimeOffset, DutyStatus>> && values[1] is System.DateTimeOffset)
            {
                var totalHours = System.Convert.ToDouble(values[0]);
                var dutyPeriods = (IEnumerable<Tuple<System.DateTimeOffset, System.DateTimeOffset, DutyStatus>>)values[2];
                var startTime = (System.DateTimeOffset)values[1];
                var points = new PointCollection();
                foreach (var tpl in dutyPeriods)
                {
                    var threshhold = tpl.Item1 - startTime;
                    // A time before the start is moved one day forward so that its offset stays
                    // positive.
                    if (threshhold.TotalSeconds < 0) threshhold += new TimeSpan(24, 0, 0);
                    var endThreshhold = tpl.Item2 - startTime;
                    if (endThreshhold.TotalSeconds < 0) endThreshhold += new TimeSpan(24, 0, 0);
                    // E.g. with start 00:00, a 06:00–12:00 period of status 3 and values[0] = 480,
                    // the points are (120, 168) and (240, 168).
                    points.Add(new Point(totalHours * (threshhold.TotalSeconds / 86400.0), 48 + (((int)(tpl.Item3) - 1) * 60)));
                    points.Add(new Point(totalHours * (endThreshhold.TotalSeconds / 86400.0), 48 + (((int)(tpl.Item3) - 1) * 60)));
                }
                return points;
            }
            else
                return new PointCollection();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
