/*
 * Password reset request for a user, valid only until used or past its expiration.
 */
using LANMEMEX.ELD.Models.Lookups;
using System;
using System.ComponentModel.DataAnnotations;

namespace LANMEMEX.ELD.Models.Registration
{
   public class UserPasswordResetRequest
   {
      public Guid Id { get; set; }
      public User User { get; set; }
      public DateTime ExpirationDate { get; set; }
      /// <summary>
      /// Compared with local DateTime.Now, so ExpirationDate must be in local time.
      /// </summary>
      public bool Expired { get { return ExpirationDate < DateTime.Now; } }
      public bool QARequired { get; set; }
      public bool Used { get; set; }

      public bool IsValid()
      {
         // Both conditions must hold: never used and not expired.
         return !Used && !Expired;
      }
   }
}
