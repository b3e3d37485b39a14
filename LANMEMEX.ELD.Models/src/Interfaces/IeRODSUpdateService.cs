/*
 * Gets the newest version after the current one, the DLL and EXE updates between two versions, a
 * session check and validation data.
 */
using LANMEMEX.ELD.Models.eRODS;
using System;


namespace LANMEMEX.ELD.Models.Interfaces
{
    public interface IeRODSUpdateService
    {
        Version GetLatestVersion(Version current);

        DLL[] GetVersionUpdates(Version current, Version newVersion);

        EXE GetERODsExecutable(Version current, Version newVersion);

        bool LoginActive(string sessionId);

        ValidationDataSet GetValidationDataSet();
    }
}
