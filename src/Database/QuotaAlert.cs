using DB.Entity;

namespace SyncLib.Database
{
    /// <summary>
    /// Represents a row in the QuotaAlert DB table
    /// </summary>
    public class QuotaAlert : Entity
    {
        public string WorkspaceName { get; set; }
        /// <summary>
        /// Plain data row; no range or uniqueness rule is enforced for these fields.
        /// </summary>
        public long DiskUsage { get; set; }
        public bool Alerted { get; set; }
    }
}
