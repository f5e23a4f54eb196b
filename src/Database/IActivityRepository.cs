using DB.Repository;

namespace SyncLib.Database
{
    /// <summary>
    /// Adds nothing beyond the generic repository operations for Activity.
    /// </summary>
    public interface IActivityRepository : IRepository<Activity>
    {
    }
}
