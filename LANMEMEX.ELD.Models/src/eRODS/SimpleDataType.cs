/*
 * Data-contract enum serialized by member name, under a contract namespace that differs from its
 * CLR namespace.
 */
using System.Runtime.Serialization;


namespace LANMEMEX.ELD.Models.eRODS
{
	[DataContract(Namespace ="http://www.agency.example/schemas/LANMEMEX.ELD.Infrastructure.Responses")]
	public enum SimpleDataType
	{
		[EnumMember]
		Int,
		[EnumMember]
		Double,
		[EnumMember]
		String,
		[EnumMember]
		DateTime
	}
}
