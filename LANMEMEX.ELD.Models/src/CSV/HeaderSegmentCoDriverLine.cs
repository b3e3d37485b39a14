/*
 * Maps the co-driver header line, whose fields are last name, first name, ELD username and the
 * line check, and ToDriver builds a Driver from the first three.
 */
using System.Collections.Generic;

namespace LANMEMEX.ELD.Models.CSV
{
    public class HeaderSegmentCoDriverLine : FileLine
	{
		public HeaderSegmentCoDriverLine(string text, int lineNumber, Interfaces.IValidationRepository repo) : base(text, lineNumber, repo)
		{
			LineType = LineType.HeaderSegmentCoDriverLine;
		}

		public override IEnumerable<ValidationError> Validate()
		{
			var errors = StandardValidation();

			return errors;
		}

		public string LastName { get { return this.Values[0]; } }
		public string FirstName { get { return this.Values[1]; } }
		public string ELDUsername { get { return this.Values[2]; } }
		public override string LineDataCheck { get { return this.Values[3]; } }

		/// <summary>
		/// Returns a new Driver on each call and sets no other Driver fields.
		/// </summary>
		public Driver ToDriver()
		{
			return new Driver() { LastName = this.LastName, FirstName = this.FirstName, ELDUserName = this.ELDUsername };
		}
	}
}
