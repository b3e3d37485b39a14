/*
 * Declares how event-bearing line classes turn themselves into Event models, and the LineType
 * codes that each line class sets in its constructor.
 */
using System;
using System.Collections.Generic;

namespace LANMEMEX.ELD.Models.CSV
{
    public interface IEventLine
    {
        /// <summary>
        /// Callers pass in every parsed CMV, user, annotation line and validation message;
        /// implementations keep only those tied to their own order number, sequence id or line
        /// number.
        /// </summary>
        Event ToEvent(TimeSpan offset, IEnumerable<CMV> cmvs, IEnumerable<User> users, IEnumerable<ELDEventAnnotationLine> eventAnnotations, IEnumerable<ValidationError> messages);
    }

    public enum LineType
    {
        CMVLine = 9,
        DriverCertificationLine = 12,
        ELDEventAnnotationLine = 11,
        ELDEventLine = 10,
        ELDLoginLogoutLine = 14,
        EmptyLine = 17,
        EnginePowerUpShutDownLine = 15,
        FileChecksumLine = 19,
        HeaderSegmentCarrierLine = 4,
        HeaderSegmentCMVLine = 3,
        HeaderSegmentCoDriverLine = 2,
        HeaderSegmentDriverLine = 1,
        HeaderSegmentELDInfoLine = 7,
        HeaderSegmentLocationLine = 6,
        HeaderSegmentShippingLine = 5,
        MalfunctionDiagnosticLine = 13,
        SectionHeaderLine = 18,
        UnidentifiedDriverProfileRecordLine = 16,
        UserLine = 8,
        Unknown = -1,
    }
}
