using DB.Repository;

namespace SyncLib.Database
{
    /// <summary>
    /// Adds nothing beyond the generic repository operations for QuotaAlert.
    /// </summary>
    public interface IQuotaAlertRepository : IRepository<QuotaAlert>
    {
    }
}
