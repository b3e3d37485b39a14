/*
 * Defines the messages exchanged with the portal as WCF data contracts, and only members marked
 * DataMember are serialized. Poll and Search both answer with a QueryResponse. GetERODRequest's Id
 * serves both GetEROD and GetELDOutputFile. SubmitERODResponse declares no members, so its reply
 * carries no data.
 */
using LANMEMEX.ELD.Models;
using LANMEMEX.ELD.Models.eRODS;
using LANMEMEX.ELD.Models.Registration;
using System;
using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Infrastructure.ServiceAccess
{
	// The request and response messages of IERODSService.

	[DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure")]
	public class PollRequest
	{
		[DataMember]
		public string InspectorKey { get; set; }

		[DataMember]
		public DateTime LastPoll { get; set; }
	}

	[DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure")]
	public class SearchRequest
	{
		/// <summary>
		/// The date range and DOT number are nullable, so a filter can be sent as null instead of a
		/// default such as DateTime.MinValue or 0.
		/// </summary>
		[DataMember]
		public DateTime? DateFrom { get; set; }

		[DataMember]
		public DateTime? DateTo { get; set; }

		[DataMember]
		public int? DOTNumber { get; set; }

		[DataMember]
		public string CarrierName { get; set; }

		[DataMember]
		public string DriverFirstName { get; set; }

		[DataMember]
		public string DriverLastName { get; set; }

		[DataMember]
		public string LicenseState { get; set; }

		[DataMember]
		public string LicenseNumber { get; set; }

		[DataMember]
		public string InspectorKey { get; set; }
	}

	/// <summary>
	/// The headers found by a Poll or a Search, and the server time they are current as of.
	/// </summary>
	[DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure")]
	public class QueryResponse
	{
		[DataMember]
		public DateTime AsOfTime { get; set; }

		/// <summary>
		/// A caller should handle both null and an empty array here, since the serializer can also
		/// read a nil array.
		/// </summary>
		[DataMember]
		public Header[] Results { get; set; }
	}

	[DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure")]
	public class GetERODRequest
	{
		[DataMember]
		public Guid Id { get; set; }
	}

	[DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure")]
	public class GetERODResponse
	{
		[DataMember]
		public EROD EROD { get; set; }
	}

	[DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure")]
	public class GetELDOutputFileResponse
	{
		[DataMember]
		public string FileName { get; set; }

		[DataMember]
		public string FileBody { get; set; }
	}

	[DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure")]
	public class SubmitERODRequest
	{
		/// <summary>
		/// The file text, its name and a comment travel together in one request.
		/// </summary>
		[DataMember]
		public string ELDFileBody { get; set; }

		[DataMember]
		public string ELDFileComment { get; set; }

		[DataMember]
		public string ELDFilename { get; set; }
	}

	[DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure")]
	public class SubmitERODResponse
	{
	}

	/// <summary>
	/// A build of eRODS: the executable and the libraries beside it.
	/// </summary>
	[DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure")]
	public class eRODSUpdateResponse
	{
		[DataMember]
		public byte[] Contents { get; set; }

		[DataMember]
		public DLL[] DLLs { get; set; }
	}

	[DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure")]
	public class ProviderUpdateResponse
	{
		/// <summary>
		/// These two arrays match what LocalDataAccess.UpdateVendorInfo takes, and each Device
		/// refers to its provider through Provider.Id.
		/// </summary>
		[DataMember]
		public Device[] ELDs { get; set; }

		[DataMember]
		public Provider[] Providers { get; set; }
	}
}
