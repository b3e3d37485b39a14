/*
 * Section numbers produced by SectionHeaderLine.Section from the SectionHeader lookup; None marks
 * a title whose lookup failed.
 */
namespace LANMEMEX.ELD.Models.CSV
{
    public enum SectionHeaderValues
    {
        ELDFileSectionHeader = 1,
        UserList = 2,
        CMVList = 3,
        ELDEventList = 4,
        ELDEventAnnotaionsAndComments = 5,
        DriversCertificationRecertificationActions = 6,
        MalfunctionsAndDataDiagnosticEvents = 7,
        ELDLoginLogoutReport = 8,
        CMVEnginePowerUpShutDownActivity = 9,
        UnidentifiedDriverProfileRecords = 10,
        EndOfFile = 11,
        None = -1
    }
}
