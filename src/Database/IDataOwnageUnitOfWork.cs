/*
 * Unit of work grouping repositories for syncs, quota alerts, activities, events, ACLs,
 * workspaces, workspace locations, notifications and background tasks, and also exposing the
 * underlying context through cont. It is disposable.
 */
using System;
using DB;
using DB.UnifOfWork;

namespace SyncLib.Database
{
    public interface IDataOwnageUnitOfWork : IUnitOfWork, IDisposable
    {
        ISyncRepository Syncs { get; }
        IQuotaAlertRepository QuotaAlerts { get; }
        IActivityRepository Activities { get; }
        IEventRepository Events { get; }
        IAclRepository Acls { get; }
        IWorkspaceRepository Workspaces { get; }
        IWorkspaceLocationRepository WorkspaceLocations { get; }
        INotificationRepository Notifications { get; }
        IBackgroundTaskRepository BackgroundTasks { get; }

        BraberiaContext cont { get; } //Temp added for old usercheck function in CloudServerLib
    }
}
