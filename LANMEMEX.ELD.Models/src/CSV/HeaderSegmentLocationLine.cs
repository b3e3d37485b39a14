/*
 * Reads the location header line: the date and time fields combine into one DateTime, latitude and
 * longitude stay as raw strings, and mileage and engine hours are optional.
 */
using System;
using System.Collections.Generic;

namespace LANMEMEX.ELD.Models.CSV
{
    public class HeaderSegmentLocationLine : FileLine
	{
		public HeaderSegmentLocationLine(string text, int lineNumber, Interfaces.IValidationRepository repo) : base(text, lineNumber, repo)
		{
			LineType = LineType.HeaderSegmentLocationLine;
		}

		public override IEnumerable<ValidationError> Validate()
		{
			var errors = StandardValidation();

			return errors;
		}

		/// <summary>
		/// The date and time fields are joined and parsed as MMddyyHHmmss; bad text in either
		/// throws FormatException.
		/// </summary>
		public DateTime CurrentDateTime { get { return DateTime.ParseExact(string.Format("{0}{1}", this.Values[0], this.Values[1]), "MMddyyHHmmss", System.Globalization.CultureInfo.InvariantCulture); } }

		public string Latitude { get { return this.Values[2]; } }

		public string Longitude { get { return this.Values[3]; } }

		/// <summary>
		/// A blank field gives null; other text is converted with the current culture.
		/// </summary>
		public int? CurrentTotalVehicleMiles { get { return !string.IsNullOrWhiteSpace(this.Values[4]) ? Convert.ToInt32(this.Values[4]) : (int?)null; } }

		/// <summary>
		/// Parsed with the invariant culture, so the decimal separator is always a point.
		/// </summary>
		public double? CurrentTotalEngineHours { get { return !string.IsNullOrWhiteSpace(this.Values[5]) ? Convert.ToDouble(this.Values[5], System.Globalization.CultureInfo.InvariantCulture) : (double?)null; } }

		public override string LineDataCheck { get { return this.Values[6]; } }

		public Location GetLocation()
		{
			return new Location(this.Values[2], this.Values[3]);
		}
	}
}
