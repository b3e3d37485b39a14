/*
 * Stores and fetches ELD output files and their Header records. Poll takes an inspector key and a
 * last-check time, and Search combines nullable date and number filters with text filters. The
 * save methods return a Guid, the kind of key that GetEROD, GetELDFile, RetainEROD and
 * SetOutputFileOwner take.
 */
using LANMEMEX.ELD.Models.CSV;
using LANMEMEX.ELD.Models.Registration;
using System;
using System.Collections.Generic;


namespace LANMEMEX.ELD.Models.Interfaces
{
	public interface IELDRepository
	{
        IEnumerable<Header> Poll(string inspectorKey, DateTime lastCheck);

		IEnumerable<Header> Search(DateTime? dateFrom, DateTime? dateTo, int? dotNumber, string carrierName,
			string licenseState, string licenseNumber, string driverFirstName, string driverLastName, string inspectorKey);

		DateTime GetRepositoryDateTime();

		EROD GetEROD(Guid guid);

		File GetELDFile(Guid guid);

		Guid SaveELDOutputFile(File outputFile, string sourceIp, ELDSource source, bool testSubmission);

		Guid SaveELDOutputFileAsync(File outputFile, string sourceIp, ELDSource source, bool testSubmission);

        string GetELDProviderName(string eldRegistrationId);

        void RetainEROD(Guid fileId);

		void SetOutputFileOwner(Guid fileId, Guid userId);

		/// <summary>
		/// The three Find methods look up test submissions by user, provider or device Guid and
		/// name the Header type in full.
		/// </summary>
		IEnumerable<LANMEMEX.ELD.Models.Header> FindUserTestSubmissions(Guid userId);

		IEnumerable<LANMEMEX.ELD.Models.Header> FindProviderTestSubmissions(Guid providerId);

		IEnumerable<LANMEMEX.ELD.Models.Header> FindELDTestSubmissions(Guid deviceId);
	}
}
