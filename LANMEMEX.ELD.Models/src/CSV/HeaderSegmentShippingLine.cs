using System.Collections.Generic;

namespace LANMEMEX.ELD.Models.CSV
{
    /// <summary>
    /// <Header Segment Shipping Line>::=
    /// <Driver Shipping Document Number>,
    /// <Exempt Driver Configuration>,
    /// <LineDataCheckValue>
    /// </summary>
    public class HeaderSegmentShippingLine : FileLine
    {
        /// <summary>
        /// Sets the line type so the shipping line is routed and reported as such.
        /// </summary>
        public HeaderSegmentShippingLine(string text, int lineNumber, Interfaces.IValidationRepository repo) : base(text, lineNumber, repo)
        {
            LineType = LineType.HeaderSegmentShippingLine;
        }

        public override IEnumerable<ValidationError> Validate()
        {
            // Only the shared count and line data checks run for the shipping fields.
            var errors = StandardValidation(); // Validate count and line data check

            return errors;
        }

        public string ShippingDocumentNumber { get { return Values[0]; } }
        /// <summary>
        /// The exemption flag is looked up in the ExemptDriverConfiguration set on each access.
        /// </summary>
        public Lookups.GenericLookupValue ExemptDriverConfiguration { get { return _repo.GetGenericLookupValue(Lookups.LookupSet.ExemptDriverConfiguration, Values[1]); } }

        /// <summary>
        /// The check value is the third value.
        /// </summary>
        public override string LineDataCheck { get { return Values[2]; } }
    }
}
