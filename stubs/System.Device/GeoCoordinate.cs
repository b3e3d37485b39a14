// Stand-in for System.Device.Location.GeoCoordinate of the .NET Framework's System.Device,
// which Mono does not ship. Only the members that LANMEMEX.ELD.Models calls.
using System;

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        private const double EarthRadiusMeters = 6376500.0;

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>
        /// Great-circle distance in meters (haversine).
        /// </summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            double lat1 = Latitude * Math.PI / 180.0, lat2 = other.Latitude * Math.PI / 180.0;
            double dLat = lat2 - lat1, dLon = (other.Longitude - Longitude) * Math.PI / 180.0;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLon / 2), 2);
            return EarthRadiusMeters * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1.0 - a));
        }
    }
}
