namespace SyncLib.Replica
{
    using System.Threading.Tasks;

    /// <summary>
    /// A task which uses a virus scanner to scan items in the replica.  Depending on the result of the scan, the item will be quarantined or removed.
    /// </summary>
    public interface IVirusScanningTask
    {
        /// <summary>
        /// May be null when no quarantine is configured. DummyVirusScanningTask never sets it, so
        /// callers cannot assume a quarantine task exists whenever a scan result calls for one.
        /// </summary>
        IQuarantineTask Quarantine { get; }
        /// <summary>  
        /// Scan the item at the specified relative path  
        /// </summary>  
        /// <param name="pPath">Absolute path</param>  
        /// <param name="pRelativePath">Path relative to the client root</param>  
        /// <returns>Result of the virus scan</returns>
        VirusScanResult Scan(string pPath, string pRelativePath);

        /// <summary>    
        /// Scan the item at the specified relative path    
        /// </summary>    
        /// <param name="pPath">Absolute path</param>    
        /// <param name="pRelativePath">Path relative to the client root</param>
        /// <returns>Result of the virus scan</returns>
        Task<VirusScanResult> ScanAsync(string pPath, string pRelativePath);
    }
}
