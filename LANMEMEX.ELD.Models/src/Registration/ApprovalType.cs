/*
 * Selects the kind of approval history: User = 1, ELD = 2, Vendor = 3.
 */
namespace LANMEMEX.ELD.Models.Registration
{
	public enum ApprovalType
	{
		User = 1,
		ELD,
		Vendor
	}
}
