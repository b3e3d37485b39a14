/*
 * Exposes the ELD info header line's four text fields as plain strings, with the fifth field as
 * the line check; validation is only the shared definition-driven one.
 */
using System.Collections.Generic;

namespace LANMEMEX.ELD.Models.CSV
{
    public class HeaderSegmentELDInfoLine : FileLine
	{
		public HeaderSegmentELDInfoLine(string text, int lineNumber, Interfaces.IValidationRepository repo) : base(text, lineNumber, repo)
		{
			LineType = LineType.HeaderSegmentELDInfoLine;
		}

		public override IEnumerable<ValidationError> Validate()
		{
			var errors = StandardValidation();

			return errors;
		}

		public string ELDRegistrationId { get { return this.Values[0]; } }
		public string ELDVendorId { get { return this.Values[1]; } }
		public string ELDAuthenticationValue { get { return this.Values[2]; } }
		public string OutputFileComment { get { return this.Values[3]; } }

		public override string LineDataCheck { get { return this.Values[4]; } }
	}
}
