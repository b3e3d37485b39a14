/*
 * Parses one event annotation CSV line into its comment, location text, username and timestamp.
 * ToEventAnnotation keeps only the comment, the location text and a user holding just the
 * username. The timestamp and sequence id are used elsewhere to pair annotations with their event.
 */
using System;
using System.Collections.Generic;
using LANMEMEX.ELD.Models.Interfaces;
using System.Globalization;

namespace LANMEMEX.ELD.Models.CSV
{
    public class ELDEventAnnotationLine : FileLine
    {
        public ELDEventAnnotationLine(string text, int lineNumber, IValidationRepository repo) : base(text, lineNumber, repo)
        {
            LineType = LineType.ELDEventAnnotationLine;
        }

        public override IEnumerable<ValidationError> Validate()
        {
            var errors = StandardValidation();

            return errors;
        }

        public string SequenceIdNumber => Values[0];
        public string ELDUsername => Values[1];
        /// <summary>
        /// The timestamp comes from the fourth and fifth columns, after the comment column, so
        /// property order here does not follow column order. The two parts are joined as
        /// MMddyyHHmmss.
        /// </summary>
        public DateTime DateTime => DateTime.ParseExact(Values[3] + Values[4], "MMddyyHHmmss", CultureInfo.InvariantCulture);
        public string CommentOrAnnotation => Values[2];
        public string DriverLocationDescription => Values[5];
        public override string LineDataCheck => Values[6];

        /// <summary>
        /// The created annotation has no time or sequence id of its own. EnteredBy is a new User
        /// carrying only ELDUserName, with every other field unset.
        /// </summary>
        public EventAnnotation ToEventAnnotation() => new EventAnnotation()
        {
            CommentOrAnnotation = this.CommentOrAnnotation,
            DriverLocationDescription = DriverLocationDescription,
            EnteredBy = new User() { ELDUserName = ELDUsername }
        };
    }
}
