/*
 * Checks certificates and ELDs against vendor data and returns an ELDStatus, and also lists
 * devices, certificates and provider names.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using LANMEMEX.ELD.Models.Registration;

namespace LANMEMEX.ELD.Models.Interfaces {
    public interface IVendorRepository {
        void UpdateRepository();

        bool UpdateRequired();

        /// <summary>
        /// options defaults to ELDLookupOptions.ValidOnly on every lookup here, so a caller that
        /// leaves it out gets that behaviour and must pass another value to change it.
        /// </summary>
        ELDStatus IsCertificateValid(X509Certificate2 cert, ELDLookupOptions options = ELDLookupOptions.ValidOnly);

        ELDStatus IsCertificateValidForDevice(X509Certificate2 cert, string eldRegistrationId, string eldId, ELDLookupOptions options = ELDLookupOptions.ValidOnly);

        ELDStatus IsELDValid(string eldRegistrationId, string eldId, ELDLookupOptions options = ELDLookupOptions.ValidOnly);

        X509Certificate2[] GetCertificates(string eldRegistrationId, string eldId, ELDLookupOptions options = ELDLookupOptions.ValidOnly);

        IEnumerable<Device> GetELDs();

        string GetELDProviderName(string eldRegistrationId);
    }
}
