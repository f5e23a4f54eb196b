using DB.Repository;

namespace SyncLib.Database
{
    /// <summary>
    /// Adds nothing beyond the generic repository operations for BackgroundTask.
    /// </summary>
    public interface IBackgroundTaskRepository : IRepository<BackgroundTask>
    {
    }
}
