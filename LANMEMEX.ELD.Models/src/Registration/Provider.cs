/*
 * Describes an ELD provider: name, mailing address, private contact details, public contact
 * details, website, audit fields and status. Data-annotation attributes set which fields are
 * required and their length limits for form validation. DataMember marks every property for
 * data-contract serialization.
 */
using LANMEMEX.ELD.Models.Lookups;
using System;
using System.ComponentModel.DataAnnotations;
using DataType = System.ComponentModel.DataAnnotations.DataType;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace LANMEMEX.ELD.Models.Registration
{
   [DataContract(Namespace = "http://registry.example/schemas/LANMEMEX.ELD.Models.Registration")]
   public class Provider
   {
      [DataMember]
      public Guid? Id { get; set; }

      /// <summary>
      /// Name must be present and between 4 and 120 characters. A three-letter name fails
      /// MinLength.
      /// </summary>
      [Required, MinLength(4), MaxLength(120)]
      [DataMember]
      public string Name { get; set; }

      /// <summary>
      /// Street and CityStateZip split the mailing address into two free-text fields of at most 256
      /// characters each.
      /// </summary>
      [Required]
      [Display(Name = "Mailing Address")]
      [MaxLength(256)]
      [DataMember]
      public string Street { get; set; }

      [Required]
      [Display(Name = "City/State/Zip")]
      [MaxLength(256)]
      [DataMember]
      public string CityStateZip { get; set; }

      /// <summary>
      /// Country is free text limited to 50 characters, not a lookup value.
      /// </summary>
      [Required]
      [MaxLength(50)]
      [DataMember]
      public string Country { get; set; }

      /// <summary>
      /// The private phone and email go with the LANMEMEX-facing contact; the public ones below are
      /// the contacts shown for ELD inquiries. All four are required.
      /// </summary>
      [Required]
      [Display(Name = "LANMEMEX Contact Phone")]
      [DataType(DataType.PhoneNumber)]
      [MaxLength(50)]
      [DataMember]
      public string PrivatePhone { get; set; }

      [Required]
      [Display(Name = "LANMEMEX Contact Email", Description = "A contact email address which may be used by LANMEMEX to follow-up with the provider")]
      [DataType(DataType.EmailAddress), MaxLength(256)]
      [DataMember]
      public string PrivateEmail { get; set; }

      [Required]
      [Display(Name = "Public Phone", Description = "A publicly available phone number where users may request more information about an ELD")]
      [DataType(DataType.PhoneNumber)]
      [MaxLength(50)]
      [DataMember]
      public string PublicPhone { get; set; }

      [Required]
      [Display(Name = "Public Email", Description = "A publicly available email address where users may request more information about an ELD")]
      [DataType(DataType.EmailAddress), MaxLength(256)]
      [DataMember]
      public string PublicEmail { get; set; }

      /// <summary>
      /// DataType.Url only hints at display and input type. MaxLength is the only constraint
      /// enforced on content here.
      /// </summary>
      [Required]
      [DataType(DataType.Url), MaxLength(256)]
      [DataMember]
      public string Website { get; set; }

      /// <summary>
      /// The audit fields carry no validation attributes, so form validation never requires them.
      /// </summary>
      [DataMember]
      public User CreatedBy { get; set; }
      [DataMember]
      public User UpdatedBy { get; set; }
      [DataMember]
      public DateTime CreatedOn { get; set; }
      [DataMember]
      public DateTime UpdatedOn { get; set; }
      /// <summary>
      /// Registration status held as a generic lookup value, with no RegistrationStatus mapping
      /// like the one on User and Device.
      /// </summary>
      [DataMember]
      public GenericLookupValue Status { get; set; }
   }
}
