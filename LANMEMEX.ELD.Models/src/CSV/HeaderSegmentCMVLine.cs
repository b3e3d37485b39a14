/*
 * Maps the vehicle header line, whose fields are power unit number, VIN, space-separated trailer
 * numbers and the line check, and ToCMV copies the first two into a CMV.
 */
using System.Collections.Generic;

namespace LANMEMEX.ELD.Models.CSV
{
    public class HeaderSegmentCMVLine : FileLine
	{
		public HeaderSegmentCMVLine(string text, int lineNumber, Interfaces.IValidationRepository repo) : base(text, lineNumber, repo)
		{
			LineType = LineType.HeaderSegmentCMVLine;
		}

		public override IEnumerable<ValidationError> Validate()
		{
			var errors = StandardValidation();

			return errors;
		}

		public string PowerUnitNumber { get { return this.Values[0]; } }

		public VIN VIN { get { return new VIN(this.Values[1]); } }

		/// <summary>
		/// A blank field gives an empty array; otherwise the field is split on single spaces, so
		/// repeated spaces give empty entries.
		/// </summary>
		public string[] TrailerNumbers { get { return string.IsNullOrWhiteSpace(this.Values[2]) ? new string[0] : this.Values[2].Split(' '); } }

		public override string LineDataCheck { get { return this.Values[3]; } }

		public CMV ToCMV()
		{
			return new CMV() { PowerUnitNumber = this.PowerUnitNumber, VIN = this.VIN };
		}
	}
}
