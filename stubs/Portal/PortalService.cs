// Part of the eRODS portal stand-in (see Program.cs): the service itself.
using LANMEMEX.ELD.Data.Local;
using LANMEMEX.ELD.Infrastructure.ServiceAccess;
using LANMEMEX.ELD.Models;
using LANMEMEX.ELD.Models.eRODS;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading.Tasks;
using ELDFile = LANMEMEX.ELD.Models.CSV.File;

namespace Portal
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class PortalService : IERODSService
    {
        private static readonly TimeSpan SessionTimeout = TimeSpan.FromMinutes(20);

        private class StoredFile
        {
            public Guid Id;
            public string FileName;
            public string Body;
            public Header Header;
            public DateTime Received;
            public bool Kept;
        }

        private readonly Dictionary<string, Tuple<string, PortalUser>> users;
        private readonly Dictionary<int, DateTime> sessions = new Dictionary<int, DateTime>();
        private readonly List<StoredFile> files = new List<StoredFile>();
        private readonly string filesFolder;
        private readonly string updateFolder;
        private readonly X509Certificate2 key;

        public PortalService(string usersFile, string filesFolder, string updateFolder, X509Certificate2 key)
        {
            users = File.ReadAllLines(usersFile).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Split(','))
                .ToDictionary(x => x[0], x => Tuple.Create(x[1], new PortalUser { UserName = x[0], Id = int.Parse(x[2]), BadgeNumber = x[3], FirstName = x[4], LastName = x[5] }));
            this.filesFolder = filesFolder;
            this.updateFolder = updateFolder;
            this.key = key;
            foreach (var path in Directory.GetFiles(filesFolder))
            {
                Store(Path.GetFileName(path), File.ReadAllText(path), true);
            }
        }

        #region Callers and files

        /// <summary>
        /// The caller, by the user name and password of the HTTP Basic authorization. Without one
        /// the reply becomes a 401 challenge, so the client sends its credentials again with them;
        /// with a wrong one it is refused the same way.
        /// </summary>
        private PortalUser Caller(bool activity = true)
        {
            var request = OperationContext.Current.IncomingMessageProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
            var header = request?.Headers[HttpRequestHeader.Authorization];
            if (header != null && header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(new[] { ':' }, 2);
                if (credentials.Length == 2 && users.TryGetValue(credentials[0], out var user) && user.Item1 == credentials[1])
                {
                    lock (sessions)
                    {
                        if (activity) sessions[user.Item2.Id] = DateTime.Now;
                    }
                    return user.Item2;
                }
            }
            var refusal = new HttpResponseMessageProperty { StatusCode = HttpStatusCode.Unauthorized, SuppressEntityBody = true };
            refusal.Headers[HttpResponseHeader.WwwAuthenticate] = "Basic realm=\"eRODS\"";
            OperationContext.Current.OutgoingMessageProperties[HttpResponseMessageProperty.Name] = refusal;
            return null;
        }

        private static EROD Parse(string fileName, string body, Guid id)
        {
            return new ELDFile(body, fileName, FileVersion.V1, new LocalValidationRepository(), new LocalVendorRepository()).ToEROD(id);
        }

        private StoredFile Store(string fileName, string body, bool kept)
        {
            var file = new StoredFile { Id = Guid.NewGuid(), FileName = fileName, Body = body, Received = DateTime.Now, Kept = kept };
            var erod = Parse(fileName, body, file.Id);
            file.Header = new Header();
            foreach (var p in typeof(Header).GetProperties().Where(x => x.CanRead && x.CanWrite))
            {
                p.SetValue(file.Header, p.GetValue(erod));
            }
            lock (files)
            {
                files.Add(file);
            }
            return file;
        }

        private StoredFile Find(Guid id)
        {
            lock (files)
            {
                return files.SingleOrDefault(x => x.Id == id) ?? throw new FaultException($"No ELD output file has the id {id}.");
            }
        }

        private QueryResponse Query(Func<Header, bool> criteria, Func<StoredFile, bool> received)
        {
            lock (files)
            {
                return new QueryResponse { AsOfTime = DateTime.Now, Results = files.Where(x => received(x) && criteria(x.Header)).Select(x => x.Header).ToArray() };
            }
        }

        private static bool Like(string value, string criterion)
        {
            return string.IsNullOrWhiteSpace(criterion) || (value ?? "").IndexOf(criterion.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        #endregion

        #region IERODSService

        /// <summary>
        /// The files sent to the official (their output file comment is the official's code) that
        /// came in since LastPoll.
        /// </summary>
        public QueryResponse Poll(PollRequest data)
        {
            if (Caller() == null) return null;
            return Query(h => h.OutputFileComment == data.InspectorKey, f => f.Received > data.LastPoll);
        }

        public QueryResponse Search(SearchRequest data)
        {
            if (Caller() == null) return null;
            return Query(h =>
                (data.DateFrom == null || h.CurrentDateTime.Date >= data.DateFrom.Value.Date)
                && (data.DateTo == null || h.CurrentDateTime.Date <= data.DateTo.Value.Date)
                && (data.DOTNumber == null || h.DOTNumber == data.DOTNumber)
                && Like(h.CarrierName, data.CarrierName)
                && Like(h.Driver?.FirstName, data.DriverFirstName)
                && Like(h.Driver?.LastName, data.DriverLastName)
                && (string.IsNullOrWhiteSpace(data.LicenseState) || h.Driver?.LicenseState?.Key == data.LicenseState)
                && Like(h.Driver?.LicenseNumber, data.LicenseNumber)
                && (string.IsNullOrWhiteSpace(data.InspectorKey) || h.OutputFileComment == data.InspectorKey), f => true);
        }

        /// <summary>
        /// The record of a file, parsed, validated and analysed as eRODS does it.
        /// </summary>
        public GetERODResponse GetEROD(GetERODRequest data)
        {
            if (Caller() == null) return null;
            var file = Find(data.Id);
            var erod = Parse(file.FileName, file.Body, file.Id);
            if (erod.ValidationStatus != ValidationStatus.Error)
            {
                erod.AnalyzeELDOutputFile(new LocalValidationRepository(), new LocalHOSRulesRepository());
                erod.LoadLocationDescriptions(new LocalLocationService());
            }
            erod.ELDSource = LANMEMEX.ELD.Models.Interfaces.ELDSource.ERODs;
            return new GetERODResponse { EROD = erod };
        }

        public GetELDOutputFileResponse GetELDOutputFile(GetERODRequest data)
        {
            if (Caller() == null) return null;
            var file = Find(data.Id);
            return new GetELDOutputFileResponse { FileName = file.FileName, FileBody = file.Body };
        }

        public SubmitERODResponse SubmitEROD(SubmitERODRequest data)
        {
            if (Caller() == null) return null;
            Store(data.ELDFilename, data.ELDFileBody, false);
            return new SubmitERODResponse();
        }

        /// <summary>
        /// Keeps a file: it is written into the files folder, which the portal reads at its start.
        /// </summary>
        public void SaveELDFile(Guid fileId)
        {
            if (Caller() == null) return;
            var file = Find(fileId);
            lock (file)
            {
                if (!file.Kept)
                {
                    File.WriteAllText(Path.Combine(filesFolder, $"{file.Id:N}_{Path.GetFileName(file.FileName)}"), file.Body);
                    file.Kept = true;
                }
            }
        }

        /// <summary>
        /// A file preserved while logged out: the portal's private key opens its AES key and IV.
        /// </summary>
        public void SaveEncryptedELDFile(EncryptedELDOutputFile file)
        {
            if (Caller() == null) return;
            using (var rsa = key.GetRSAPrivateKey())
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(rsa.Decrypt(file.Key, RSAEncryptionPadding.OaepSHA1), rsa.Decrypt(file.IV, RSAEncryptionPadding.OaepSHA1)))
            {
                Store(file.FileName, Encoding.UTF8.GetString(decryptor.TransformFinalBlock(file.Contents, 0, file.Contents.Length)), false);
            }
        }

        public PortalUser GetUser()
        {
            return Caller();
        }

        public bool CheckSession()
        {
            var user = Caller(false);
            if (user == null) return false;
            lock (sessions)
            {
                return sessions.TryGetValue(user.Id, out var last) && DateTime.Now - last < SessionTimeout;
            }
        }

        /// <summary>
        /// The version of the update folder's eRODS.exe when it is newer than the caller's.
        /// </summary>
        public Version GetLatestVersion(Version current)
        {
            if (Caller() == null) return null;
            var exe = updateFolder == null ? null : Path.Combine(updateFolder, "eRODS.exe");
            if (exe == null || !File.Exists(exe)) return current;
            var latest = AssemblyName.GetAssemblyName(exe).Version;
            return latest > current ? latest : current;
        }

        public eRODSUpdateResponse GetUpdate(Version localVersion)
        {
            if (Caller() == null) return null;
            if (GetLatestVersion(localVersion) == localVersion) throw new FaultException("There is no newer version of eRODS.");
            var root = Path.GetFullPath(updateFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return new eRODSUpdateResponse
            {
                Contents = File.ReadAllBytes(Path.Combine(root, "eRODS.exe")),
                DLLs = Directory.GetFiles(root, "*.dll", SearchOption.AllDirectories).Select(x => new DLL
                {
                    FileName = x.Substring(root.Length),
                    Contents = File.ReadAllBytes(x),
                    Version = AssemblyName.GetAssemblyName(x).Version
                }).ToArray()
            };
        }

        public ProviderUpdateResponse GetELDProviderFile()
        {
            if (Caller() == null) return null;
            var elds = new LocalVendorRepository().GetELDs().ToArray();
            return new ProviderUpdateResponse { ELDs = elds, Providers = elds.Select(x => x.Provider).GroupBy(x => x.Id).Select(x => x.First()).ToArray() };
        }

        public ValidationDataSet GetValidationMetadataUpdate()
        {
            if (Caller() == null) return null;
            return ValidationMetadata();
        }

        /// <summary>
        /// The portal's seven validation tables, as eRODS replaces its own with them.
        /// </summary>
        public static ValidationDataSet ValidationMetadata()
        {
            var lookupSets = ValidationDataAccess.getLookupSets("Y");
            var lookupSetValues = new DataTable();
            foreach (DataRow set in lookupSets.Rows) lookupSetValues.Merge(ValidationDataAccess.getLookupSetValues(Convert.ToInt32(set["lookup_set_id"]), "Y"));
            var fileLines = ValidationDataAccess.getFileLines("Y");
            var fileLineValues = new DataTable();
            foreach (DataRow line in fileLines.Rows) fileLineValues.Merge(ValidationDataAccess.getFileLineValues(Convert.ToInt32(line["line_id"]), "Y"));
            return new ValidationDataSet
            {
                ErorrMessages = SimpleDataTable.FromDataTable(ValidationDataAccess.getErrorMessages("Y")),
                ErrorMessageDescriptions = SimpleDataTable.FromDataTable(ValidationDataAccess.getErrorMessageDescriptions("Y")),
                RegularExpressions = SimpleDataTable.FromDataTable(ValidationDataAccess.getRegexpDefintiions("Y")),
                FileLines = SimpleDataTable.FromDataTable(fileLines),
                FileLineValues = SimpleDataTable.FromDataTable(fileLineValues),
                LookupSets = SimpleDataTable.FromDataTable(lookupSets),
                LookupSetValues = SimpleDataTable.FromDataTable(lookupSetValues)
            };
        }

        public Task<QueryResponse> PollAsync(PollRequest data) => Task.FromResult(Poll(data));
        public Task<QueryResponse> SearchAsync(SearchRequest data) => Task.FromResult(Search(data));
        public Task<GetERODResponse> GetERODAsync(GetERODRequest data) => Task.FromResult(GetEROD(data));
        public Task<GetELDOutputFileResponse> GetELDOutputFileAsync(GetERODRequest data) => Task.FromResult(GetELDOutputFile(data));
        public Task<SubmitERODResponse> SubmitERODAsync(SubmitERODRequest data) => Task.FromResult(SubmitEROD(data));
        public Task<PortalUser> GetUserAsync() => Task.FromResult(GetUser());
        public Task<Version> GetLatestVersionAsync(Version current) => Task.FromResult(GetLatestVersion(current));
        public Task<eRODSUpdateResponse> GetUpdateAsync(Version localVersion) => Task.FromResult(GetUpdate(localVersion));
        public Task<ProviderUpdateResponse> GetELDProviderFileAsync() => Task.FromResult(GetELDProviderFile());
        public Task<ValidationDataSet> GetValidationMetadataUpdateAsync() => Task.FromResult(GetValidationMetadataUpdate());
        public Task SaveELDFileAsync(Guid fileId) => Task.Run(() => SaveELDFile(fileId));
        public Task SaveEncryptedELDFileAsync(EncryptedELDOutputFile file) => Task.Run(() => SaveEncryptedELDFile(file));
        public Task<bool> CheckSessionAsync() => Task.FromResult(CheckSession());

        #endregion
    }
}
