/*
 * Invitation for a vendor, sent to an email address, valid until used or past its expiration time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace LANMEMEX.ELD.Models.Registration
{
   public class Invite
   {
      public Guid Id { get; set; }

      public Guid VendorId { get; set; }

      public string InviteEmail { get; set; }

      public DateTime Expiration { get; set; }

      /// <summary>
      /// Compared with local DateTime.Now, so Expiration must be stored in local time.
      /// </summary>
      public bool  Expired { get { return Expiration < DateTime.Now; } }

      public bool Used { get; set; }

      public bool IsValid() {
         // True only when the invite is both unused and not expired.
         return !Used & !Expired;
      }
   }
}
