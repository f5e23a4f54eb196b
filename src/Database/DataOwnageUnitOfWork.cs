/*
 * Abstract unit of work that groups repositories for syncs, quotas, activities, events, ACLs,
 * workspaces, notifications and background tasks over one BraberiaContext. The setters are
 * protected, so derived classes assign each repository.
 */
namespace SyncLib.Database {
    using DB.UnifOfWork;
    using DB;
    using DB.Repository;

    public abstract class DataOwnageUnitOfWork : UnitOfWork, IDataOwnageUnitOfWork
    {
        public ISyncRepository Syncs { get; protected set; }
        public IQuotaAlertRepository QuotaAlerts { get; protected set; }
        public IActivityRepository Activities { get; protected set; }
        public IEventRepository Events { get; protected set; }
        public IAclRepository Acls { get; protected set; }
        public IWorkspaceRepository Workspaces { get; protected set; }
        public IWorkspaceLocationRepository WorkspaceLocations { get; protected set; }
        public INotificationRepository Notifications { get; protected set; }
        public IBackgroundTaskRepository BackgroundTasks { get; protected set; }


        /// <summary>
        /// Public, but as the class is abstract only derived constructors can call it.
        /// </summary>
        public DataOwnageUnitOfWork(BraberiaContext context) : base(context) { }
        public BraberiaContext cont { get { return _context; } }
    }
}
