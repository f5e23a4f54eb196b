using System;
using System.Collections.Generic;
using SyncLib.Messaging.Enum;
using SyncLib.Messaging.Messages.Events.Handlers;

namespace SyncLib.Messaging
{
    public class SubscriptionHandler : Base
    {
        public static Dictionary<string, MessageEventHandler> _dicHandlers = new Dictionary<string, MessageEventHandler>();

        /// <summary>
        /// Returns one cached handler per event name, created on first use by naming convention;
        /// for example, WorkspaceUpdated maps to Events.Handlers.WorkspaceUpdatedHandler. Returns
        /// null if no such type exists or it is not a T.
        /// </summary>
        public static T GetHandler<T>(MessageName pEventType) where T : MessageEventHandler
        {
            // The lock stops concurrent first calls from adding the same key twice, which would
            // make Dictionary.Add throw.
            lock (_dicHandlers)
            {
                string strType = pEventType.ToString();

                if (!_dicHandlers.ContainsKey(strType))
                {
                    Type objType = System.Type.GetType("SyncLib.Messaging.Messages.Events.Handlers." + strType + "Handler");
                    Log.Debug("Creating subscription handler for type " + objType);
                    // A failed lookup is not cached, so the reflection search repeats on every
                    // call.
                    if (objType != null)
                    {
                        _dicHandlers.Add(strType, (MessageEventHandler)Activator.CreateInstance(objType));
                    }
                    else
                    {
                        Log.Error("Unable to create subscription handler for " + objType);
                    }
                }

                if (_dicHandlers.ContainsKey(strType))
                {
                    return _dicHandlers[strType] as T;
                }

                return null;
            }
        }
    
    }
}
