/*
 * Stores an uploaded file's name, description, raw bytes, type lookup and who created or archived
 * it, and when.
 */
using System;
using System.ComponentModel.DataAnnotations;
using LANMEMEX.ELD.Models.Lookups;

namespace LANMEMEX.ELD.Models.Registration
{ 
   public class ResourceFile
   {
      public Guid Id { get; set; }
      public string FileName { get; set; }

      public string Description { get; set; }

      /// <summary>
      /// The whole file content is held in memory as a byte array.
      /// </summary>
      public byte[] Contents { get; set; }
      public User CreatedBy { get; set; }
      public DateTime CreatedOn { get; set; }

      public User ArchivedBy { get; set; }
      /// <summary>
      /// Non-nullable, so a file never archived holds DateTime.MinValue unless set.
      /// </summary>
      public DateTime ArchivedOn { get; set; }

      public GenericLookupValue Type { get; set; }
   }
}
