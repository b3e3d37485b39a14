/*
 * Wraps one driver line from the file header. Each property reads a fixed position of the parsed
 * Values, and ToDriver copies those properties into a Driver model. Validate runs only the shared
 * StandardValidation, so the field contents are checked no further here.
 */
using System.Collections.Generic;
using LANMEMEX.ELD.Models.Lookups;

namespace LANMEMEX.ELD.Models.CSV
{
    /// <summary>
    /// 	<Header Segment Driver Line>::=
    /// <Driver Last Name>,
    /// <Driver First Name>,
    /// <ELD Username>,
    /// <Driver’s License Issuing State>,
    /// <Driver’s License Number>,
    /// <LineDataCheckValue>
    /// </summary>
    public class HeaderSegmentDriverLine : FileLine
    {
        public HeaderSegmentDriverLine(string text, int lineNumber, Interfaces.IValidationRepository repo) : base(text, lineNumber, repo)
        {
            LineType = LineType.HeaderSegmentDriverLine;
        }

        public override IEnumerable<ValidationError> Validate()
        {
            var errors = StandardValidation(); // Validate count and line data check

            return errors;
        }

        public string LastName { get { return Values[0]; } }
        public string FirstName { get { return Values[1]; } }
        public string ELDUsername { get { return Values[2]; } }
        /// <summary>
        /// Resolved through the repository on every read, so ToDriver and each other caller trigger
        /// a new GetState lookup of the raw state text.
        /// </summary>
        public State LicenseState { get { return _repo.GetState(Values[3]); } }
        public string LicenseNumber { get { return Values[4]; } }

        public override string LineDataCheck { get { return Values[5]; } }

        public Driver ToDriver()
        {
            return new Driver
            {
                LastName = LastName,
                FirstName = FirstName,
                ELDUserName = ELDUsername,
                LicenseNumber = LicenseNumber,
                LicenseState = LicenseState,
            };
        }
    }
}
