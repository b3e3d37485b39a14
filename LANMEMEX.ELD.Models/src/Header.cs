/*
 * Carries the file-level data of a log output: carrier, driver and co-driver, vehicle, trailers,
 * shipping document, ELD identifiers, day start time, UTC offset, current time and location, plus
 * validation status and messages. Identity depends on the optional Guid Id: headers with the same
 * Id are equal, and without an Id equality falls back to reference equality. CreatedBy, ProviderID
 * and DeviceID are excluded from both DataContract and Json.NET output.
 */
namespace LANMEMEX.ELD.Models
{
    using LANMEMEX.ELD.Infrastructure;
    using LANMEMEX.ELD.Models.Lookups;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public class Header
    {
        [DataMember]
        public string[] TrailerNumbers { get; set; }

        [DataMember]
        public int MultidayBasis { get; set; }

        [DataMember]
        public string ShippingDocumentNumber { get; set; }

        [DataMember]
        public string ELDProvider { get; set; }

        [DataMember]
        public GenericLookupValue ExemptDriverConfiguration { get; set; }

        [DataMember]
        public TimeSpan DayStartTime { get; set; }

        [DataMember]
        public TimeSpan UTCOffset { get; set; }

        /// <summary>
        /// Passes the calendar date of CurrentDateTime along with the offset to the ToUSTimeZone
        /// extension from the infrastructure project.
        /// </summary>
        [IgnoreDataMember]
        public string TimeZoneDescription { get => UTCOffset.ToUSTimeZone(CurrentDateTime.Date); }

        [DataMember]
        public string ELDRegistrationId { get; set; }

        [DataMember]
        public string ELDVendorId { get; set; }

        [DataMember]
        public Guid? Id { get; set; }

        [DataMember]
        public Driver Driver { get; set; }

        [DataMember]
        public Driver CoDriver { get; set; }

        [DataMember]
        public CMV CMV { get; set; }

        [DataMember]
        public int DOTNumber { get; set; }

        [DataMember]
        public string CarrierName { get; set; }
        /// <summary>
        /// CarrierName "X" with DOTNumber 1234567 gives "X (U.S. DOT# 1234567)".
        /// </summary>
        [IgnoreDataMember]
        public string Carrier { get => $"{CarrierName} (U.S. DOT# {DOTNumber})"; }

        [DataMember]
        public DateTimeOffset CurrentDateTime { get; set; }

        [DataMember]
        public Location CurrentLocation { get; set; }

        [DataMember]
        public string OutputFileComment { get; set; }

        [DataMember]
        public ValidationStatus ValidationStatus { get; set; }

        [DataMember]
        public IList<ValidationError> FileValidationMessages { get; set; }
        /// <summary>
        /// When this header has an Id, another header is equal only if its Id matches; otherwise
        /// object reference equality decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Header && Id != null ? (obj as Header).Id == Id : base.Equals(obj);
        }
        /// <summary>
        /// Hashes the Id when present so equal headers share a hash, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Id == null ? base.GetHashCode() : Id.GetHashCode();
        }

        [IgnoreDataMember]
        public Guid? CreatedBy { get; set; }

        [IgnoreDataMember]
        public Guid? ProviderID { get; set; }

        [IgnoreDataMember]
        public Guid? DeviceID { get; set; }
    }
}
