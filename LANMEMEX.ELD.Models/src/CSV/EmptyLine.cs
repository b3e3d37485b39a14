/*
 * Represents a blank file line, tagged as an empty line, which validates only through the shared
 * standard checks.
 */
using System;
using System.Collections.Generic;
using LANMEMEX.ELD.Models.Interfaces;

namespace LANMEMEX.ELD.Models.CSV
{
    public class EmptyLine : FileLine
    {
        public EmptyLine(String text, Int32 lineNumber, IValidationRepository repo) : base(text, lineNumber, repo)
        {
            LineType = LineType.EmptyLine;
        }

        /// <summary>
        /// No field is read from Values here, so a blank line's data check is always an empty
        /// string.
        /// </summary>
        public override String LineDataCheck => String.Empty;
        public override IEnumerable<ValidationError> Validate()
        {
            var messages = StandardValidation();

            return messages;
        }
    }
}
