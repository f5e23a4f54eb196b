/*
 * Outcomes of a virus scan; Unknown is 0 and so it is the value of an unset result.
 */
namespace SyncLib.Replica
{
    public enum VirusScanResult
    {
        Unknown,
        Clean,
        VirusDetected,
        Error,
        ScanFailed,
        ScanningDisabled
    }
}
