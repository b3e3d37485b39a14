using LANMEMEX.ELD.Models.Lookups;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using DataType = System.ComponentModel.DataAnnotations.DataType;
using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models.Registration
{
   /// <summary>
   /// Contract namespace must match on both ends of the service or these members will not
   /// deserialize.
   /// </summary>
   [DataContract(Namespace = "http://registry.example/schemas/LANMEMEX.ELD.Models.Registration")]
   public class Device
   {
      [DataMember]
      public Guid? Id { get; set; }

      [DataMember]
      public Provider Provider { get; set; }

      [DataMember]
      public string ELDRegistrationId { get; set; }

      /// <summary>
      /// MinLength and MaxLength of 6 together demand exactly six characters; Required rejects a
      /// null value before either length check applies.
      /// </summary>
      [Required]
      [MaxLength(6, ErrorMessage = "ELD Identifier must be 6 characters long")]
      [MinLength(6, ErrorMessage = "ELD Identifier must be 6 characters long")]
      [Display(Name = "ELD Identifier", Description = "A six character alphanumeric identifier assigned to this device by its manufacturer")]
      [DataMember]
      public string ELDIdentifier { get; set; }

      [Required]
      [Display(Name = "Product Name")]
      [MaxLength(120)]
      [DataMember]
      public string ProductName { get; set; }

      [Required]
      [Display(Name = "Software Version")]
      [MaxLength(20)]
      [DataMember]
      public string Version { get; set; }

      [Required]
      [Display(Name = "Model Number")]
      [MaxLength(120)]
      [DataMember]
      public string Model { get; set; }

      [DataMember]
      public ResourceFile ProductImage { get; set; }

      /// <summary>
      /// Flags computed by the service so callers can show history links without loading every past
      /// file.
      /// </summary>
      [DataMember]
      public bool HasImageHistory { get; set; }
      [DataMember]
      public ResourceFile UserManual { get; set; }
      [DataMember]
      public bool HasManualHistory { get; set; }
      /// <summary>
      /// Description of the supported and certified data transfer mechanisms
      /// and step-by-step instructions for a driver to produce and transfer
      /// the ELD records to an authorized safety official
      /// </summary>
      [Required]
      [Display(Name = "Data Transfer Description", Description = "Description of the supported and certified data transfer mechanisms and step-by-step instructions for a driver to produce and transfer the ELD records to an authorized safety official")]
      [DataType(DataType.MultilineText)]
      [DataMember]
      public string DataTransferDescription { get; set; }
      [DataMember]
      public IEnumerable<TransferMethods> TransferMethodsSupported { get; set; }

      /// <summary>
      /// Summary of current malfunctions and supported diagnostics malfunction and error codes
      /// in tabular or other useful format per § 395.34(a)(1) and § 395.34(a)(2) respectively.
      /// </summary>
      [Required]
      [Display(Name = "Summary of Malfunctions")]
      [DataType(DataType.MultilineText)]
      [DataMember]
      public string MalfunctionSummary { get; set; }

      /// <summary>
      /// Description of the procedure to validate an ELD authentication value
      /// against records that methodically describes how the product was tested.
      /// </summary>
      [Required]
      [Display(Name = "Procedure to validate an ELD authentication value")]
      [DataType(DataType.MultilineText)]
      [DataMember]
      public string AuthenticationProcedure { get; set; }

      [DataMember]
      public DateTime CreatedDate { get; set; }
      [DataMember]
      public DateTime UpdatedDate { get; set; }
      [DataMember]
      public User CreatedBy { get; set; }
      [DataMember]
      public User UpdatedBy { get; set; }
      /// <summary>
      /// The full list of past certifications, while Certification holds the current one.
      /// </summary>
      [DataMember]
      public IEnumerable<Certification> CertificationHistory { get; set; }
      [DataMember]
      public Certification Certification { get; set; }
      [DataMember]
      public IEnumerable<Certificate> Certificates { get; set; }
      /// <summary>
      /// Three separate flags: a device can have a certificate that is valid but expired, or
      /// unexpired but not valid, so none implies the others.
      /// </summary>
      [DataMember]
      public bool HasCertificate { get; set; }
      [DataMember]
      public bool HasValidCertificate { get; set; }
      [DataMember]
      public bool HasNonExpiredCertificate { get; set; }

      [DataMember]
      public GenericLookupValue Status { get; set; }

      /// <summary>
      /// Derived from Status and excluded from the contract, so the receiver recomputes it from the
      /// Status it gets.
      /// </summary>
      [IgnoreDataMember]
      public RegistrationStatus RegistrationStatus {
         get {
            // A missing status or status ID maps to Unknown; any other lookup ID is cast
            // directly, so IDs with no matching enum member yield an unnamed value.
            return (RegistrationStatus)(Status?.ID ?? (int)RegistrationStatus.Unknown);
         }
      }

      [DataMember]
      [Display(Name = "Revoke Reason")]
      public string RevokeReason { get; set; }
      
      
   }
}
