using LANMEMEX.ELD.Models;
using LANMEMEX.ELD.Models.eRODS;
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace LANMEMEX.ELD.Infrastructure.ServiceAccess
{
	/// <summary>
	/// The client of the eRODS portal: every operation goes to the channel of the endpoint
	/// configured for the contract ServiceAccess.IERODSService.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
	public partial class ERODSServiceClient : ClientBase<IERODSService>, IERODSService
	{
		public ERODSServiceClient()
		{
		}

		public QueryResponse Poll(PollRequest data)
		{
			return Channel.Poll(data);
		}

		public Task<QueryResponse> PollAsync(PollRequest data)
		{
			return Channel.PollAsync(data);
		}

		public QueryResponse Search(SearchRequest data)
		{
			return Channel.Search(data);
		}

		public Task<QueryResponse> SearchAsync(SearchRequest data)
		{
			return Channel.SearchAsync(data);
		}

		public GetERODResponse GetEROD(GetERODRequest data)
		{
			return Channel.GetEROD(data);
		}

		public Task<GetERODResponse> GetERODAsync(GetERODRequest data)
		{
			return Channel.GetERODAsync(data);
		}

		public GetELDOutputFileResponse GetELDOutputFile(GetERODRequest data)
		{
			return Channel.GetELDOutputFile(data);
		}

		public Task<GetELDOutputFileResponse> GetELDOutputFileAsync(GetERODRequest data)
		{
			return Channel.GetELDOutputFileAsync(data);
		}

		public SubmitERODResponse SubmitEROD(SubmitERODRequest data)
		{
			return Channel.SubmitEROD(data);
		}

		public Task<SubmitERODResponse> SubmitERODAsync(SubmitERODRequest data)
		{
			return Channel.SubmitERODAsync(data);
		}

		public PortalUser GetUser()
		{
			return Channel.GetUser();
		}

		public Task<PortalUser> GetUserAsync()
		{
			return Channel.GetUserAsync();
		}

		public Version GetLatestVersion(Version current)
		{
			return Channel.GetLatestVersion(current);
		}

		public Task<Version> GetLatestVersionAsync(Version current)
		{
			return Channel.GetLatestVersionAsync(current);
		}

		public eRODSUpdateResponse GetUpdate(Version localVersion)
		{
			return Channel.GetUpdate(localVersion);
		}

		public Task<eRODSUpdateResponse> GetUpdateAsync(Version localVersion)
		{
			return Channel.GetUpdateAsync(localVersion);
		}

		public ProviderUpdateResponse GetELDProviderFile()
		{
			return Channel.GetELDProviderFile();
		}

		public Task<ProviderUpdateResponse> GetELDProviderFileAsync()
		{
			return Channel.GetELDProviderFileAsync();
		}

		public ValidationDataSet GetValidationMetadataUpdate()
		{
			return Channel.GetValidationMetadataUpdate();
		}

		public Task<ValidationDataSet> GetValidationMetadataUpdateAsync()
		{
			return Channel.GetValidationMetadataUpdateAsync();
		}

		public void SaveELDFile(Guid fileId)
		{
			Channel.SaveELDFile(fileId);
		}

		public Task SaveELDFileAsync(Guid fileId)
		{
			return Channel.SaveELDFileAsync(fileId);
		}

		public void SaveEncryptedELDFile(EncryptedELDOutputFile file)
		{
			Channel.SaveEncryptedELDFile(file);
		}

		public Task SaveEncryptedELDFileAsync(EncryptedELDOutputFile file)
		{
			return Channel.SaveEncryptedELDFileAsync(file);
		}

		public bool CheckSession()
		{
			return Channel.CheckSession();
		}

		public Task<bool> CheckSessionAsync()
		{
			return Channel.CheckSessionAsync();
		}
	}
}
