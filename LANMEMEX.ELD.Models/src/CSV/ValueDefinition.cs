/*
 * Describes validation rules. A LineDefinition holds its expected value count and its per-field
 * ValueDefinitions, and each ValueDefinition holds a position, bounds, a pattern, allowed values,
 * a data type and the error message ids to report for each failed check.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LANMEMEX.ELD.Models.CSV
{
    public class LineDefinition
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public bool Required { get; set; }
        public int ValueCount { get; set; }

        public List<ValueDefinition> ValueDefinitions { get; set; }
    }

    public class ValueDefinition
    {
        public int Id { get; set; }
        public LineDefinition Line { get; set; }
        public int Position { get; set; }
        public string Description { get; set; }
        public bool Required { get; set; }
        /// <summary>
        /// Nullable, so a field can have either bound, both or neither.
        /// </summary>
        public decimal? Min { get; set; }
        public decimal? Max { get; set; }

        /// <summary>
        /// Holds both a compiled Regex and its source text; nothing here keeps the two in step.
        /// </summary>
        public Regex Pattern { get; set; }
        public string RegexPattern { get; set; }
        public string[] ValidValues { get; set; }
        public Lookups.DataType DataType { get; set; }

        public int RequiredErrorMessageId { get; set; }
        public int LengthErrorMessageId { get; set; }
        public int FormatErrorMessageId { get; set; }
        public int ValidValuesErrorMessageId { get; set; }
        public int DataTypeErrorMessageId { get; set; }
    }
}
