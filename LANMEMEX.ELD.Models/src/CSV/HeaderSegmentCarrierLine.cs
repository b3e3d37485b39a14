/*
 * Maps the carrier header line to typed values that are parsed from its fields on every access;
 * the getters throw on text that validation would reject, so read them only after validation.
 */
using System;
using System.Collections.Generic;

namespace LANMEMEX.ELD.Models.CSV
{
    public class HeaderSegmentCarrierLine : FileLine
	{
		public HeaderSegmentCarrierLine(string text, int lineNumber, Interfaces.IValidationRepository repo) : base(text, lineNumber, repo)
		{
			LineType = LineType.HeaderSegmentCarrierLine;
		}

		public override IEnumerable<ValidationError> Validate()
		{
			var errors = StandardValidation();

			return errors;
		}
		public int DOTNumber { get { return Convert.ToInt32(this.Values[0]); } }
		public string CarrierName { get { return this.Values[1]; } }
		public int MultidayBasisUsed { get { return Convert.ToInt32(this.Values[2]); } }
		/// <summary>
		/// The format holds only a time, so the date part is the current date.
		/// </summary>
		public DateTime Hour24PeriodStartTime { get { return DateTime.ParseExact(this.Values[3], "HHmmss", System.Globalization.CultureInfo.InvariantCulture); } }
		/// <summary>
		/// The field is negated: a value of 5 gives an offset of -5 hours.
		/// </summary>
		public TimeSpan UTCOffset { get { return new TimeSpan(-Convert.ToInt32(this.Values[4]), 0, 0); } }

		public override string LineDataCheck { get { return this.Values[5]; } }
	}
}
