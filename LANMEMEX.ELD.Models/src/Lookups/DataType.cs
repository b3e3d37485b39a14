/*
 * Numbered from String = 1 to Hex = 8, so 0 matches no member.
 */
namespace LANMEMEX.ELD.Models.Lookups
{
	public enum DataType
	{
		String=1,
		Date,
		Time,
		Decimal,
		Integer,
		VIN,
		Coordinate,
		Hex
	}
}
