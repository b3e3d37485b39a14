/*
 * Returns one kind of metadata's update since a given time, as bytes.
 */
using System;


namespace LANMEMEX.ELD.Models.Interfaces
{
    public interface IMetadataService
    {
        byte[] GetMetadataUpdate(MetadataType type, DateTimeOffset lastUpdated);
    }
}
