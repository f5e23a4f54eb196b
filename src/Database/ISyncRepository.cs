using DB.Repository;

namespace SyncLib.Database
{
    /// <summary>
    /// Adds nothing beyond the generic repository operations for Sync.
    /// </summary>
    public interface ISyncRepository : IRepository<Sync>
    {
    }
}
