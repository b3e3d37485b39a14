/*
 * Wraps one parsed CSV line for a CMV and turns it into a CMV model. Fields are read by position
 * from Values. Validation is just the shared standard check. ToCMV keeps only the errors whose
 * Line equals this line's number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANMEMEX.ELD.Models.Interfaces;

namespace LANMEMEX.ELD.Models.CSV
{
    public class CMVLine : FileLine
    {
        public CMVLine(string text, int lineNumber, IValidationRepository repo) : base(text, lineNumber, repo)
        {
            LineType = LineType.CMVLine;
        }

        public override IEnumerable<ValidationError> Validate()
        {
            var errors = StandardValidation();

            return errors;
        }

        /// <summary>
        /// Convert.ToInt32 throws on text that is not an integer, so a bad first column fails here
        /// rather than in Validate.
        /// </summary>
        public int OrderNumber => Convert.ToInt32(Values[0]);
        public string PowerUnitNumber => Values[1];
        public VIN VIN => new VIN(Values[2]);
        public override string LineDataCheck => Values[3];

        /// <summary>
        /// The error filter is left as a lazy query over the passed sequence, so it is evaluated
        /// each time ValidationMessages is enumerated.
        /// </summary>
        public CMV ToCMV(IEnumerable<ValidationError> errors) => new CMV()
        {
            OrderNumber = this.OrderNumber,
            PowerUnitNumber = this.PowerUnitNumber,
            VIN = this.VIN,
            ValidationMessages = errors.Where(x => x.Line == LineNumber)
        };
    }
}
