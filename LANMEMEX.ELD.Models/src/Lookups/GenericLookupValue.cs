/*
 * Provides the shared lookup shape: nullable ID, key, descriptions, display order and an active
 * flag. Equality and hashing use the ID when this value has one and the Key otherwise. Implicit
 * conversions build lookups from enums, ints and strings, so callers can assign those directly
 * where a lookup is expected.
 */
namespace LANMEMEX.ELD.Models.Lookups
{
    using Newtonsoft.Json;
    using System;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models/Lookups")]
    public class GenericLookupValue
    {
        [DataMember]
        public int? ID { get; set; }

        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string ShortDescription { get; set; }

        [DataMember]
        public decimal? DisplayOrder { get; set; }

        [DataMember]
        public bool Active { get; set; }

        public override bool Equals(object obj)
        {
            // When this value has an ID only IDs are compared; when it has none, Keys are
            // compared.
            return obj is GenericLookupValue &&
                (ID != null ? (((GenericLookupValue)obj).ID == ID) : ((GenericLookupValue)obj).Key == Key);
        }

        public override int GetHashCode()
        {
            // Hashes the ID, else the Key, else 0, following the same order as Equals.
            return ID != null ? ID.GetHashCode() : (Key == null ? 0 : Key.GetHashCode());
        }

        public override string ToString()
        {
            return Description;
        }

        [IgnoreDataMember]
        [JsonProperty]
        public string _toString { get => ToString(); }

        public static implicit operator GenericLookupValue(EventType et)
        {
            return new GenericLookupValue { ID = (int)et, Key = ((int)et).ToString() };
        }
        /// <summary>
        /// Any enum converts through its integer value; for example, value 3 gives ID 3 and Key
        /// "3".
        /// </summary>
        public static implicit operator GenericLookupValue(Enum e)
        {
            return new GenericLookupValue { ID = Convert.ToInt32(e), Key = Convert.ToInt32(e).ToString() };
        }
        /// <summary>
        /// Sets only ID, leaving Key null, so the result equals any lookup with the same ID.
        /// </summary>
        public static implicit operator GenericLookupValue(int e)
        {
            return new GenericLookupValue { ID = e };
        }
        /// <summary>
        /// Sets only Key; with ID null, Equals compares by Key.
        /// </summary>
        public static implicit operator GenericLookupValue(string e)
        {
            return new GenericLookupValue { Key = e };
        }
    }
}
