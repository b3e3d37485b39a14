/*
 * Answers vendor and device questions by calling ValidationDataAccess directly, without caching: a
 * provider's name, the full list of registered devices, and a status check. GetELDs maps each
 * returned row into a Device with its Provider and status. IsELDValid turns the requested lookup
 * options into database flags and casts the returned number to ELDStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LANMEMEX.ELD.Models.Interfaces;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using LANMEMEX.ELD.Models.Registration;
using LANMEMEX.ELD.Infrastructure;
using LANMEMEX.ELD.Models.Lookups;

namespace LANMEMEX.ELD.Data.Local
{
    public class LocalVendorRepository : IVendorRepository
    {

        #region IVendorRepository Members

        public X509Certificate2[] GetCertificates(string eldRegistrationId, string eldId, ELDLookupOptions options = ELDLookupOptions.Default)
        {
            throw new NotImplementedException();
        }

        public string GetELDProviderName(string eldRegistrationId)
        {
            return ValidationDataAccess.getEldProviderName(eldRegistrationId);
        }

        /// <summary>
        /// The rows are fetched once per call, but the Select is deferred. Each enumeration of the
        /// result creates new Device objects. Columns read with Field&lt;T&gt; throw on DBNull,
        /// while the columns read with "as string" become null.
        /// </summary>
        public IEnumerable<Models.Registration.Device> GetELDs()
        {
            return ValidationDataAccess.getElds("")
                .AsEnumerable().Select(e =>
                    new Models.Registration.Device()
                    {
                        Id = e.Field<Guid>("eld_id"),
                        Provider = new Models.Registration.Provider()
                        { 
                            Id = e.Field<Guid>("vendor_id"),
                            Name = e.Field<string>("company_name"),
                            PrivateEmail = e.Field<string>("email"),
                            PublicEmail = e["public_email"] as string,
                            PublicPhone = e["public_phone"] as string,
                            Website = e["website"] as string
                        },
                        ProductName = e["device_name"] as string,
                        Model = e["model_number"] as string,
                        Version = e["software_version"] as string,
                        ELDIdentifier = e["eld_identifier"] as string,
                        ELDRegistrationId = e["eld_registration_id"] as string,
                        Status = new GenericLookupValue()
                        {
                            ID = Convert.ToInt32(e["status_id"]),
                            Description = e.Field<string>("status_desc")
                        },
                        RevokeReason = e["revoke_reason"] as string
                    });
        }

        public ELDStatus IsCertificateValid(X509Certificate2 cert, ELDLookupOptions options = ELDLookupOptions.CheckRegistrationExpiration)
        {
            throw new NotImplementedException();
        }

        public ELDStatus IsCertificateValidForDevice(X509Certificate2 cert, string eldRegistrationId, string eldId, ELDLookupOptions options = ELDLookupOptions.CheckRegistrationExpiration)
        {
            throw new NotImplementedException();
        }

        public ELDStatus IsELDValid(string eldRegistrationId, string eldId, ELDLookupOptions options = ELDLookupOptions.CheckRegistrationExpiration)
        {
            // Each option flag is converted separately. With the default options, only the
            // registration expiration check is requested, and the suspension, revocation and
            // decertification checks are not.
            int devOutput = Convert.ToInt32(ValidationDataAccess.checkEldStatus(
                eldRegistrationId,
                eldId,
                "",
                options.HasFlag(ELDLookupOptions.CheckRegistrationExpiration).ToDBFlag(),
                options.HasFlag(ELDLookupOptions.CheckSuspension).ToDBFlag(),
                options.HasFlag(ELDLookupOptions.CheckRevocation).ToDBFlag(),
                options.HasFlag(ELDLookupOptions.CheckDecertification).ToDBFlag()));
            // Any integer the query returns is cast, including values that are not named ELDStatus
            // members.
            return (ELDStatus)devOutput;
        }

        public void UpdateRepository()
        {
            throw new NotImplementedException();
        }

        public bool UpdateRequired()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
