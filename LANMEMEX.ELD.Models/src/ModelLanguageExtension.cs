/*
 * Converts a heading in degrees to one of sixteen compass points, each covering 22.5 degrees
 * centred on its direction.
 */
namespace LANMEMEX.ELD.Models
{
    public static class ModelLanguageExtension
    {

        public static CompassDirection ToCompassDirection(this double val)
        {
            // Because && binds tighter than ||, north covers 348.75 to 360 plus anything below
            // 11.25, negative values included. Later tests rely on order: each is reached only
            // when every earlier bound failed, so 100 passes none below 78.75 and lands on E for
            // being under 101.25.
            if (val <= 360 && val >= 348.75 || val < 11.25)
            {
                return CompassDirection.N;
            }
            else if (val < 33.75)
            {
                return CompassDirection.NNE;
            }
            else if (val < 56.25)
            {
                return CompassDirection.NE;
            }
            else if (val < 78.75)
            {
                return CompassDirection.ENE;
            }
            else if (val < 101.25)
            {
                return CompassDirection.E;
            }
            else if(val < 123.75)
            {
                return CompassDirection.ESE;
            }
            else if (val < 146.25)
            {
                return CompassDirection.SE;
            }
            else if (val < 168.75)
            {
                return CompassDirection.SSE;
            }
            else if (val < 191.25)
            {
                return CompassDirection.S;
            }
            else if (val < 213.75)
            {
                return CompassDirection.SSW;
            }
            else if (val < 236.25)
            {
                return CompassDirection.SW;
            }
            else if (val < 258.75)
            {
                return CompassDirection.WSW;
            }
            else if (val < 281.25)
            {
                return CompassDirection.W;
            }
            else if (val < 303.75)
            {
                return CompassDirection.WNW;
            }
            else if (val < 326.25)
            {
                return CompassDirection.NW;
            }
            else if (val < 348.75)
            {
                return CompassDirection.NNW;
            }
            else
            {
                // Reached only for values above 360 and for NaN, which fails every comparison.
                return CompassDirection.UNK;
            }
        }   
    }
}
