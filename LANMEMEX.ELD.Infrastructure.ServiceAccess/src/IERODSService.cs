using LANMEMEX.ELD.Models;
using LANMEMEX.ELD.Models.eRODS;
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace LANMEMEX.ELD.Infrastructure.ServiceAccess
{
	[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(ConfigurationName = "ServiceAccess.IERODSService",
			Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure")]
	public interface IERODSService
	{
		#region Service Methods

		#region Polling

		/// <summary>
		/// Retrieves any new requests from the ERODS Portal.
		/// </summary>
		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/Poll", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/PollResponse")]
		QueryResponse Poll(PollRequest data);

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/Poll", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/PollResponse")]
		Task<QueryResponse> PollAsync(PollRequest data);

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/Search", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/SearchResponse")]
		QueryResponse Search(SearchRequest data);

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/Search", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/SearchResponse")]
		Task<QueryResponse> SearchAsync(SearchRequest data);

		#endregion

		#region User eROD Queries

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetEROD", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetERODResponse")]
		GetERODResponse GetEROD(GetERODRequest data);

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetEROD", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetERODResponse")]
		Task<GetERODResponse> GetERODAsync(GetERODRequest data);

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetELDOutputFile", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetELDOutputFileResponse")]
		GetELDOutputFileResponse GetELDOutputFile(GetERODRequest data);

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetELDOutputFile", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetELDOutputFileResponse")]
		Task<GetELDOutputFileResponse> GetELDOutputFileAsync(GetERODRequest data);

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/SubmitEROD", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/SubmitERODResponse")]
		SubmitERODResponse SubmitEROD(SubmitERODRequest data);

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/SubmitEROD", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/SubmitERODResponse")]
		Task<SubmitERODResponse> SubmitERODAsync(SubmitERODRequest data);

		#endregion

		#region TU/General Queries

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetUser", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetUserResponse")]
		PortalUser GetUser();

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetUser", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetUserResponse")]
		Task<PortalUser> GetUserAsync();

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetLatestVersion", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetLatestVersionResponse")]
		Version GetLatestVersion(Version current);

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetLatestVersion", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetLatestVersionResponse")]
		Task<Version> GetLatestVersionAsync(Version current);

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetUpdate", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetUpdateResponse")]
		eRODSUpdateResponse GetUpdate(Version localVersion);

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetUpdate", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetUpdateResponse")]
		Task<eRODSUpdateResponse> GetUpdateAsync(Version localVersion);

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetELDProviderFile", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetELDProviderFileResponse")]
		ProviderUpdateResponse GetELDProviderFile();

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetELDProviderFile", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetELDProviderFileResponse")]
		Task<ProviderUpdateResponse> GetELDProviderFileAsync();

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetValidationMetadataUpdate", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetValidationMetadataUpdateResponse")]
		ValidationDataSet GetValidationMetadataUpdate();

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetValidationMetadataUpdate", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/GetValidationMetadataUpdateResponse")]
		Task<ValidationDataSet> GetValidationMetadataUpdateAsync();

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/SaveELDFile", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/SaveELDFileResponse")]
		void SaveELDFile(Guid fileId);

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/SaveELDFile", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/SaveELDFileResponse")]
		Task SaveELDFileAsync(Guid fileId);

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/SaveEncryptedELDFile", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/SaveEncryptedELDFileResponse")]
		void SaveEncryptedELDFile(EncryptedELDOutputFile file);

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/SaveEncryptedELDFile", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/SaveEncryptedELDFileResponse")]
		Task SaveEncryptedELDFileAsync(EncryptedELDOutputFile file);

		/// <summary>
		/// Check whether a session with the eRODS portal is active
		/// </summary>
		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/CheckSession", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/CheckSessionResponse")]
		bool CheckSession();

		[OperationContract(Action = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/CheckSession", ReplyAction = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Infrastructure/IERODSService/CheckSessionResponse")]
		Task<bool> CheckSessionAsync();

		#endregion

		#endregion
	}
}
