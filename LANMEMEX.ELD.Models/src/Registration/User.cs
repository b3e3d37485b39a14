/*
 * Holds a user account: identity, contact details, vendor link, roles and account flags. The
 * account type is derived from the role names on each read, and the registration status from the
 * status lookup ID.
 */
using LANMEMEX.ELD.Models.Lookups;
using System;
using System.ComponentModel.DataAnnotations;
using DataType = System.ComponentModel.DataAnnotations.DataType;
using System.Linq;

namespace LANMEMEX.ELD.Models.Registration
{
   public class User
   {
      public Guid? Id { get; set; }

      public string Username { get; set; }
      public Provider Vendor { get; set; }
      [Required]
      public string Name { get; set; }
      [Required, DataType(DataType.EmailAddress)]
      public string Email { get; set; }

      /// <summary>
      /// Kept as a string, not a DateTime.
      /// </summary>
      public string LastLogin { get; set; }

      /// <summary>
      /// Null roles give Public. Any exact, case-sensitive match of Administrator, LANMEMEX
      /// Approver or LANMEMEX Reviewer gives LANMEMEX. Anything else, including an empty array,
      /// gives Provider.
      /// </summary>
      public UserType Type => (UserRoles == null) ?  UserType.Public : (UserRoles.Contains("Administrator") || UserRoles.Contains("LANMEMEX Approver") || UserRoles.Contains("LANMEMEX Reviewer")) ? UserType.LANMEMEX : UserType.Provider;

      public LANMEMEX.ELD.Models.Lookups.GenericLookupValue Status { get; set; }

      /// <summary>
      /// A missing status or status ID maps to Unknown, as on Device.
      /// </summary>
      public RegistrationStatus RegistrationStatus => (RegistrationStatus)(Status?.ID ?? (int)RegistrationStatus.Unknown);

      [Required]
      public string Title { get; set; }

      [Required]
      public string Phone { get; set; }

      [Display(Name = "Alternate Phone")]
      public string AlternatePhone { get; set; }

      /// <summary>
      /// ResetRequired and QAUpdateRequired are plain flags with no behavior attached in this
      /// class.
      /// </summary>
      public bool ResetRequired { get; set; }

      public bool QAUpdateRequired { get; set; }

      public string[] PasswordQuestions { get; set; }

      public bool IsLockedOut { get; set; }

      public bool IsApproved { get; set; }

      public string Comments { get; set; }

      /// <summary>
      /// Drives Type above, so changing role names here changes the user's account type.
      /// </summary>
      public string[] UserRoles { get; set; }

   }
}
