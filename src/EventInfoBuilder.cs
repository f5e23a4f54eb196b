/*
 * Fluent builder that gets an IEventInfo from the library's Unity container and then sets client-
 * or server-specific fields on it. Each setter acts only when the resolved object implements the
 * matching interface and otherwise does nothing. Every setter returns the builder, so calls can be
 * chained.
 */
using SyncLib.Database;
using DB.Entity;
using Unity.Resolution;
using SyncLib.Ioc;
using Unity;
using System;

namespace SyncLib
{
    public class EventInfoBuilder
    {
        public IEventInfo Info { get; private set; }

        public EventInfoBuilder(EventType eventType, NodeType nodeType, string path = "", string roothPath = "")
        {
            // The override keys must match the constructor parameter names of the type registered
            // for IEventInfo, and that registration decides whether client, server or replica info
            // comes back.
            Info = SynclibContainer.Get().Resolve<IEventInfo>(
                new ParameterOverrides
                {
                    {"eventType", eventType},
                    {"nodeType", nodeType},
                    {"path", path},
                    {"roothPath", roothPath}
                }
                );
        }
        public EventInfoBuilder SetSyncType(SyncPathType synctype)
        {
            if (Info is IClientEventInfo)
            {
                (Info as IClientEventInfo).SyncType = synctype;
            }
            return this;
        }
        public EventInfoBuilder SetSyncStatus(SyncStatus syncStatus)
        {
            if (Info is IClientEventInfo)
            {
                (Info as IClientEventInfo).SyncStatus = syncStatus;
            }
            return this;
        }
        /// <summary>
        /// This overload is picked by its SyncDirection argument and sets SyncDirection, not
        /// SyncStatus.
        /// </summary>
        public EventInfoBuilder SetSyncStatus(SyncDirection syncDirectory)
        {
            if (Info is IClientEventInfo)
            {
                (Info as IClientEventInfo).SyncDirection = syncDirectory;
            }
            return this;
        }
        public EventInfoBuilder SetHighPrio(bool highPrio)
        {
            if (Info is IClientEventInfo)
            {
                (Info as IClientEventInfo).HighPriority = highPrio;
            }
            return this;
        }
        public EventInfoBuilder SetWorkspaceName(string name)
        {
            if (Info is IServerEventInfo)
            {
                (Info as IServerEventInfo).WorkspaceName = name;
            }
            return this;
        }
        public EventInfoBuilder SetLocationId(Guid locationId)
        {
            if (Info is IServerEventInfo)
            {
                (Info as IServerEventInfo).LocationId = locationId;
            }
            return this;
        }
    }
}
