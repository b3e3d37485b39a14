/*
 * Names the numeric error ids passed to the repository's GetError, such as UnexpectedLine and
 * InvalidEventCode used by the line classes.
 */
using System.ComponentModel.DataAnnotations;

// Keep this up to date as error numbers are added to the repository
namespace LANMEMEX.ELD.Models
{
    public enum ErrorMessage
    {
        /// <summary>
        /// -1 for an unexpected failure and 0 for no error sit outside the positive ids.
        /// </summary>
        UnexpectedError = -1,

        NoError = 0,

        LineDataCheck = 1,

        InvalidValueCount = 2,

        FileDataCheck = 3,
        InvalidCharacter = 4,

        UnexpectedLine = 5,

        MissingSection = 6,

        MissingCMV = 7,

        MissingUser = 8,

        UnmatchedAnnoation = 9,

        MissingLine = 10,

        DuplicateSection = 11,

        /// <summary>
        /// The numbering jumps here and below, and the members are not in numeric order, so each
        /// value has to be read from its member and not from its position.
        /// </summary>
        UnexpectedEmptyLine = 21,

        InvalidLineDelimeter = 22,

        WrappedInQuotes = 23,
        NoLines = 29,

        EmptyFile = 30,

        NotAFile = 36,

        ELDRevoked = 33,

        InvalidELD = 32,

        InvalidEventCode = 38,

        CertificateExpired = 39,

        ParamMismatch = 40,

        TestELDInfo = 41,

        ELDPending = 42,

        InvalidSignature = 43,

        UnableToDecrypt = 44,

        InvalidSubject = 45,

        MultipleAttachments = 46,

        NoAttachment = 47,

        OdometerJump = 49,

        EventEdit = 50,

        Malfunction = 51,

        DataDiagnostic = 52,

        UnidentifiedDrivingTime = 53,
    }
}
