/*
 * Data-contract enum whose members are each marked EnumMember, so they serialize by name and
 * renaming one changes the wire form.
 */
using System.Runtime.Serialization;


namespace LANMEMEX.ELD.Models.Registration
{
	[DataContract(Namespace ="http://www.agency.example/schemas/LANMEMEX.ELD.Models.Registration")]
	public enum TransferMethods
	{
		[EnumMember]
		Email,
		[EnumMember]
		WebServices,
		[EnumMember]
		Bluetooth,
		[EnumMember]
		USB
	}
}
