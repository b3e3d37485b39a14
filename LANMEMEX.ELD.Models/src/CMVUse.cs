/*
 * Records one vehicle's use within a day; MilesDriven subtracts the odometer minimum from the
 * maximum, so 1200 to 1450 gives 250.
 */
using System;
using LANMEMEX.ELD.Infrastructure;

namespace LANMEMEX.ELD.Models
{
    public class CMVUse
    {
        public CMV CMV { get; set; }

        public Range<int> OdometerRange { get; set; }

        public Range<double> EngineHourRange { get; set; }

        public string ShippingDocument { get; set; }

        public int MilesDriven
        {
            get { return OdometerRange.Maximum - OdometerRange.Minimum; }
        }
    }
}
