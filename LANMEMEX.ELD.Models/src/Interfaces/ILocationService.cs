/*
 * Describes coordinates, longitude first, either one at a time or in bulk, where each input
 * Location maps to its described one.
 */
using System;
using System.Collections.Generic;

namespace LANMEMEX.ELD.Models.Interfaces
{
    public interface ILocationService
    {
        bool UpdateRequired();

        void UpdateRepository();

        Location GetLocationDescription(Double longitude, Double latitude);

        IDictionary<Location, Location> GetLocationDescriptions(IEnumerable<Location> locations);
    }
}
