/*
 * Represents a section title line. Its LineDataCheck is always empty, and Section maps the title
 * to a SectionHeaderValues member through the repository lookup.
 */
using System.Collections.Generic;

namespace LANMEMEX.ELD.Models.CSV
{
    /// <summary>
    /// 	<Section Header Line>::=
    /// <Section Title>,
    /// <LineDataCheckValue>
    /// </summary>
    public class SectionHeaderLine : FileLine
    {
        public SectionHeaderLine(string text, int lineNumber, Interfaces.IValidationRepository repo) : base(text, lineNumber, repo)
        {
            LineType = LineType.SectionHeaderLine;
        }

        public override IEnumerable<ValidationError> Validate()
        {
            var errors = StandardValidation(); // Validate count and line data check

            return errors;
        }

        public override string LineDataCheck { get { return string.Empty; } }
        public string Title { get { return Values[0]; } }

        public Models.CSV.SectionHeaderValues Section
        {
            get
            {
                // The lookup's Description holds the section number; any exception along the way,
                // such as a null lookup result or a non-numeric Description, falls back to None.
                try { return (Models.CSV.SectionHeaderValues)(System.Convert.ToInt32(_repo.GetGenericLookupValue(Lookups.LookupSet.SectionHeader, Title).Description)); }
                catch { return Models.CSV.SectionHeaderValues.None; }
            }
        }
    }
}
