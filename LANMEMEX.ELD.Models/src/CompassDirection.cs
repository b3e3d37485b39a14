using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models
{
    /// <summary>
    /// The values from 0 to 15 step clockwise around the compass in sixteenths, starting at north.
    /// </summary>
    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public enum CompassDirection
    {
        /// <summary>
        /// The Driver is traveling n (North)
        /// </summary>
        [EnumMember]
        N = 0,
        /// <summary>
        ///  ,The Driver is traveling nne (North by North East)
        /// </summary>
        [EnumMember]
        NNE = 1,
        /// <summary>
        /// The Driver is traveling ne (North East)
        /// </summary>
        [EnumMember]
        NE = 2,
        /// <summary>
        ///  The Driver is traveling ene (East by North East)
        /// </summary>
        [EnumMember]
        ENE = 3,
        /// <summary>
        /// The Driver is traveling e (East)
        /// </summary>
        [EnumMember]
        E = 4,
        /// <summary>
        ///  The Driver is traveling ese (East by South East)
        /// </summary>
        [EnumMember]
        ESE = 5,
        /// <summary>
        /// The Driver is traveling se (South East)
        /// </summary>
        [EnumMember]
        SE = 6,
        /// <summary>
        /// The Driver is traveling sse (South by South East)
        /// </summary>
        [EnumMember]
        SSE = 7,
        /// <summary>
        /// The Driver is traveling s (South)
        /// </summary>
        [EnumMember]
        S = 8,
        /// <summary>
        ///  The Driver is traveling ssw (South by South West)
        /// </summary>
        [EnumMember]
        SSW = 9,
        /// <summary>
        /// The Driver is traveling sw (South West)
        /// </summary>
        [EnumMember]
        SW = 10,
        /// <summary>
        /// The Driver is traveling wsw (West by South West)
        /// </summary>
        [EnumMember]
        WSW = 11,
        /// <summary>
        /// The Driver is traveling w (West)
        /// </summary>
        [EnumMember]
        W = 12,
        /// <summary>
        /// The Driver is traveling wnw (West by North West)
        /// </summary>
        [EnumMember]
        WNW = 13,
        /// <summary>
        /// The Driver is traveling nw (North West)
        /// </summary>
        [EnumMember]
        NW = 14,
        /// <summary>
        /// The Driver is traveling nnw (North by North West)
        /// </summary>
        [EnumMember]
        NNW = 15,
        /// <summary>
        /// The Driver is traveling Unknown (Unknown)
        /// </summary>
        [EnumMember]
        UNK = 16,
    }
}
