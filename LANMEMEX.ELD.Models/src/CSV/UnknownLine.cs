/*
 * Stands for a line that matches no known format. Validating it always reports a single
 * UnexpectedLine error covering columns 1 through the line's length, and no standard checks run.
 */
using System.Collections.Generic;

namespace LANMEMEX.ELD.Models.CSV
{
    public class UnknownLine : FileLine
    {
        public UnknownLine(string text, int lineNumber, Interfaces.IValidationRepository repo) : base(text, lineNumber, repo)
        {
            LineType = LineType.Unknown;
        }

        public override IEnumerable<ValidationError> Validate()
        {
            return new ValidationError[] { _repo.GetError(ErrorMessage.UnexpectedLine, LineNumber, 1, base.Text.Length) };
        }

        public override string LineDataCheck { get { return string.Empty; } }
    }
}
