using System.Threading.Tasks;

namespace SyncLib.Replica
{
    public interface IVirusScanningTask
    {
        IQuarantineTask Quarantine { get; }

        VirusScanResult Scan(string pPath,string pRelativePath);

        Task<VirusScanResult> ScanAsync(string pPath, string pRelativePath);
    }
}
