/*
 * Records one certifying statement, who made it, when, and the IP address stored with it.
 */
using LANMEMEX.ELD.Models.Registration;
using System;
using System.ComponentModel.DataAnnotations;

namespace LANMEMEX.ELD.Models.Registration
{
   public class Certification
   {
      public Guid Id { get; set; }
      /// <summary>
      /// Required makes the statement mandatory under data-annotation validation, and MultilineText
      /// asks editors to render it as a text area.
      /// </summary>
      [Required]
      [Display(Name = "Certifying Statment of LANMEMEX Regulation Testing", Description = "Description of how the product was tested to comply with LANMEMEX regulations.")]
      [DataType(DataType.MultilineText)]
      public string Statement { get; set; }
      public User CompanyUser { get; set; }
      public DateTime PerformedOn { get; set; }
      public string Ip { get; set; }
   }
}
