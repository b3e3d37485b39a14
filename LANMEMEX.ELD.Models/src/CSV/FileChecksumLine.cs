/*
 * Models the trailing file checksum line: it runs only the shared validation, reads its first
 * field as the file-level check, and carries no per-line check.
 */
using System.Collections.Generic;

namespace LANMEMEX.ELD.Models.CSV
{
    public class FileChecksumLine : FileLine
	{
		public FileChecksumLine(string text, int lineNumber, Interfaces.IValidationRepository repo) : base(text, lineNumber, repo)
		{
			LineType = LineType.FileChecksumLine;
		}

		public override IEnumerable<ValidationError> Validate()
		{
			var errors = StandardValidation();

			return errors;
		}

		/// <summary>
		/// Empty, so checkLineDataCheck skips this line.
		/// </summary>
		public override string LineDataCheck { get { return string.Empty; } }

		public string FileDataCheck { get { return this.Values[0]; } }

	}

}
