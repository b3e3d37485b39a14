using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;

namespace LANMEMEX.ELD.Infrastructure
{
    /// <summary>
    /// General extension helpers shared by the models, the data layer, the launcher and eRODS.
    /// </summary>
    public static class LanguageExtension
    {
        /// <summary>
        /// Pairs each item with the one after it: N items give N-1 results.
        /// </summary>
        public static IEnumerable<TResult> SelectWithNext<T, TResult>(this IEnumerable<T> source, Func<T, T, TResult> selector)
        {
            using (var e = source.GetEnumerator())
            {
                if (!e.MoveNext())
                    yield break;
                var cur = e.Current;
                while (e.MoveNext())
                {
                    yield return selector(cur, e.Current);
                    cur = e.Current;
                }
            }
        }

        /// <summary>
        /// Pairs each item with the one before it; the first item is paired with default(T).
        /// </summary>
        public static IEnumerable<TResult> SelectWithPrevious<T, TResult>(this IEnumerable<T> source, Func<T, T, TResult> selector)
        {
            var prev = default(T);
            foreach (var cur in source)
            {
                yield return selector(cur, prev);
                prev = cur;
            }
        }

        /// <summary>
        /// Initial great-circle bearing from one coordinate to another, in degrees 0 to 360 clockwise from north.
        /// </summary>
        public static double GetDegreeBearing(this GeoCoordinate from, GeoCoordinate to)
        {
            double lat1 = from.Latitude * Math.PI / 180, lat2 = to.Latitude * Math.PI / 180;
            double dLon = (to.Longitude - from.Longitude) * Math.PI / 180;
            double y = Math.Sin(dLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            return (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
        }

        /// <summary>
        /// Names the US time zone of an offset from UTC on the given date, e.g. -5:00 on a winter date gives
        /// "Eastern Standard Time" and on a summer date "Central Daylight Time".
        /// </summary>
        public static string ToUSTimeZone(this TimeSpan utcOffset, DateTime date)
        {
            var march = new DateTime(date.Year, 3, 1);
            var november = new DateTime(date.Year, 11, 1);
            var dstStart = march.AddDays((7 - (int)march.DayOfWeek) % 7 + 7);
            var dstEnd = november.AddDays((7 - (int)november.DayOfWeek) % 7);
            bool daylight = date.Date >= dstStart && date.Date < dstEnd;
            string[] zones = { "Hawaii", "Alaska", "Pacific", "Mountain", "Central", "Eastern", "Atlantic" };
            int index = (int)utcOffset.TotalHours + 10 - (daylight ? 1 : 0);
            if (utcOffset.Minutes != 0 || index < 0 || index >= zones.Length)
                return "UTC" + (utcOffset < TimeSpan.Zero ? "-" : "+") + utcOffset.ToString(@"hh\:mm");
            return zones[index] + (daylight ? " Daylight Time" : " Standard Time");
        }

        /// <summary>
        /// The database's flag convention: "Y" for true, "N" for false.
        /// </summary>
        public static string ToDBFlag(this bool value)
        {
            return value ? "Y" : "N";
        }

        public static string ToYesNo(this bool value)
        {
            return value ? "Yes" : "No";
        }

        /// <summary>
        /// A time of day in the short time pattern, e.g. 6:30 PM.
        /// </summary>
        public static string ToShortTimeOfDay(this TimeSpan time)
        {
            return DateTime.Today.Add(time).ToShortTimeString();
        }

        /// <summary>
        /// Replaces each character that a file name cannot hold with an underscore.
        /// </summary>
        public static string MakeCleanFilename(string fileName)
        {
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, '_');
            }
            return fileName;
        }
    }
}
