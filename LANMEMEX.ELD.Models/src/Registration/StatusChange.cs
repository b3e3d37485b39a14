/*
 * Records one status change: the new status, when it happened, who approved it in which role, and
 * a comment.
 */
using System;
using LANMEMEX.ELD.Models.Lookups;

namespace LANMEMEX.ELD.Models.Registration
{
   public class StatusChange
   {
      public string Comment { get; set; }

      public string ApprovedDescription { get; set; }

      public ApprovalType ApprovalType { get; set; }

      /// <summary>
      /// Nullable, so a change may have no approved item id.
      /// </summary>
      public Guid? ApprovedId { get; set; }

      public DateTime StatusDate { get; set; }

      public GenericLookupValue Status { get; set; }

      public User Approver { get; set; }

      public string ApproverRole { get; set; }
   }
}
