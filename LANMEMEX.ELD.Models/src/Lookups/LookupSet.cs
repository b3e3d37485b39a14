/*
 * Values are explicit and unordered, so an unnumbered new last member would take 15 and clash with
 * SectionHeader.
 */
namespace LANMEMEX.ELD.Models.Lookups {
    public enum LookupSet {
        AccountType = 9,
        State = 1,
        Country = 13,
        EventType = 2,
        EventCode = 3,
        MultidayBasis = 12,
        EventRecordStatus = 5,
        EventRecordOrigin = 4,
        MalfunctionOrDiagnosticCode = 16,
        SectionHeader = 15,
        ExemptDriverConfiguration = 14,
    }
}
