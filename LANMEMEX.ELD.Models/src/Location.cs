/*
 * Represents an event position either as parsed coordinates or as one of three flag states: not
 * available, manually entered or in error. The string constructor maps the marker values "X", "M"
 * and "E" to those flags; any other input is parsed as invariant-culture numbers. ToString picks
 * the first set flag, then falls back to raw coordinates or a distance, direction, state and
 * feature description. Equality looks only at coordinates rounded to two decimals and ignores the
 * flags.
 */
using LANMEMEX.ELD.Models.Lookups;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models
{
    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public class Location
    {
        /// <summary>
        /// Defaults mark the position Unknown with zero coordinates, state key "XX" and feature
        /// "Not Set", so ToString prints the coordinates until those values are replaced.
        /// </summary>
        public Location()
        {
            ManualEntry = false;
            NotAvailable = false;
            ErrorPresent = false;
            Unknown = true;
            Longitude = 0;
            Latitude = 0;
            State = new State { Key = "XX" };
            FeatureName = "Not Set";
            Direction = CompassDirection.E;
            Distance = 0;
        }
        public Location(string latitude, string longitude)
        {
            ManualEntry = false;
            NotAvailable = false;
            ErrorPresent = false;
            Unknown = true;
            Longitude = 0;
            Latitude = 0;
            State = new State { Key = "XX" };
            FeatureName = "Not Set";
            Direction = CompassDirection.E;
            Distance = 0;

            // Markers are tested in the order X, M, E and match if either coordinate holds them,
            // so "X" with "M" yields NotAvailable.
            if (longitude == "X" || latitude == "X")
            {
                ManualEntry = false;
                NotAvailable = true;
                ErrorPresent = false;
                Longitude = 0;
                Latitude = 0;
            }
            else if (longitude == "M" || latitude == "M")
            {
                ManualEntry = true;
                NotAvailable = false;
                ErrorPresent = false;
                Longitude = 0;
                Latitude = 0;
            }
            else if (longitude == "E" || latitude == "E")
            {
                ManualEntry = false;
                NotAvailable = false;
                ErrorPresent = true;
                Longitude = 0;
                Latitude = 0;
            }
            else
            {
                ManualEntry = false;
                NotAvailable = false;
                Longitude = Convert.ToDouble(longitude, System.Globalization.CultureInfo.InvariantCulture);
                Latitude = Convert.ToDouble(latitude, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        [DataMember]
        public double Longitude { get; set; }
        [DataMember]
        public double Latitude { get; set; }
        [DataMember]
        public bool ManualEntry { get; set; }
        [DataMember]
        public bool ErrorPresent { get; set; }
        [DataMember]
        public bool NotAvailable { get; set; }
        [DataMember]
        public bool Unknown { get; set; }
        [DataMember]
        public string FeatureName { get; set; }
        [DataMember]
        public CompassDirection Direction { get; set; }
        [DataMember]
        public State State { get; set; }
        [DataMember]
        public int Distance { get; set; }
        /// <summary>
        /// Compares coordinates as two-decimal strings, so 41.123 and 41.1249 both become "41.12"
        /// and match.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Location && ((Location)obj).Longitude.ToString("0.00").Equals(Longitude.ToString("0.00")) && ((Location)obj).Latitude.ToString("0.00").Equals(Latitude.ToString("0.00"));
        }

        /// <summary>
        /// Sums the hashes of the same rounded strings, so locations that are equal always hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Longitude.ToString("0.00").GetHashCode() + Latitude.ToString("0.00").GetHashCode();
        }

        /// <summary>
        /// With no flag set and Unknown false, Distance 5, Direction N, state "IL" and feature
        /// "Town" print "5mi N IL Town"; Distance 0 drops the distance and direction.
        /// </summary>
        public override string ToString()
        {
            if (NotAvailable)
            {
                return "Position Compliance Malfunction";
            }
            else if (ManualEntry)
            {
                return "Position Manualy Entered";
            }
            else if (ErrorPresent)
            {
                return "Position Error";
            }
            else if (Unknown)
            {
                return $"{Latitude}, {Longitude}";
            }
            else
            {
                return Distance == 0 ? $"{State.Key} {FeatureName}" : $"{Distance}mi {Direction} {State.Key} {FeatureName}";
            }
        }
        [IgnoreDataMember]
        [JsonProperty]
        public string _toString { get => ToString(); }

        /// <summary>
        /// Has no DataMember, so neither DataContract nor Json.NET output includes it.
        /// </summary>
        public string Coordinates { get => $"{Latitude}, {Longitude}"; }
    }
}
