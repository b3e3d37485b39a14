/*
 * Finds a place description for map coordinates in the local database. GetLocationDescriptions
 * copies the latitude and longitude of every location into a two-column table and passes the whole
 * table to LocationDataAccess in one call. It then maps each returned coordinate pair to a
 * Location that carries the nearest place's name, state and coordinates.
 */
using LANMEMEX.ELD.Models;
using LANMEMEX.ELD.Models.Interfaces;
using LANMEMEX.ELD.Models.Lookups;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LANMEMEX.ELD.Data.Local
{
    public class LocalLocationService : ILocationService
    {
        #region ILocationService Members

        /// <summary>
        /// Describes each location by the nearest place: its name, state and coordinates, keyed by
        /// the location it describes.
        /// </summary>
        public IDictionary<Location, Location> GetLocationDescriptions(IEnumerable<Location> locations)
        {
            var locs = new DataTable();
            locs.Columns.Add("latitude", typeof(double));
            locs.Columns.Add("longitude", typeof(double));
            foreach (var location in locations)
            {
                locs.Rows.Add(location.Latitude, location.Longitude);
            }

            var results = new Dictionary<Location, Location>();
            foreach (DataRow r in LocationDataAccess.getLocationDescriptions(locs).Rows)
            {
                // The key is a new Location built from the returned values, so a caller finds its
                // entry only if Location equality matches on these coordinates. A location that
                // gets no returned row has no entry, and a repeated pair keeps the last row.
                var key = new Location() { Latitude = Convert.ToDouble(r["latitude"]), Longitude = Convert.ToDouble(r["longitude"]) };
                results[key] = new Location()
                {
                    Latitude = Convert.ToDouble(r["place_latitude"]),
                    Longitude = Convert.ToDouble(r["place_longitude"]),
                    FeatureName = r.Field<string>("feature_name"),
                    State = new State() { Key = r.Field<string>("state") },
                    Unknown = false
                };
            }
            return results;
        }

        public Location GetLocationDescription(double longitude, double latitude)
        {
            throw new NotImplementedException();
        }

        public void UpdateRepository()
        {
            throw new NotImplementedException();
        }

        public bool UpdateRequired()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
