/*
 * Extends a stored resource file with certificate details: thumbprint, subject, issuer, serial
 * number, signature algorithm, key length, expiration and an active flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography.X509Certificates;

namespace LANMEMEX.ELD.Models.Registration
{
   public class Certificate : ResourceFile
   {
      public bool Active { get; set; }
      public DateTime Expiration { get; set; }
      public string Thumbprint { get; set; }
       /// <summary>
       /// Nullable and separate from the inherited Id, so it can stay empty when the file itself
       /// already has an identity.
       /// </summary>
       public Guid? CertificateId { get; set; }
       public string SignatureAlgorthm { get; set; }
       public string Subject { get; set; }
       public string Issuer { get; set; }
       public string SerialNumber { get; set; }

       public int KeyLength { get; set; }
    }
}
