/*
 * Scanner that never scans: both methods report ScanningDisabled, and Quarantine is never
 * assigned, so it reads null.
 */
namespace SyncLib.Replica
{
    using System.Threading.Tasks;

    public class DummyVirusScanningTask : IVirusScanningTask
    {

        public IQuarantineTask Quarantine { get; }

        public VirusScanResult Scan(string pPath, string pRelativePath)
        {
            return VirusScanResult.ScanningDisabled;
        }

        public async Task<VirusScanResult> ScanAsync(string pPath, string pRelativePath)
        {
            // Task.Delay(0) completes at once, so the async path returns without yielding.
            await Task.Delay(0);
            return VirusScanResult.ScanningDisabled;
        }
    }
}
