/*
 * Dispatches each incoming message on a background task to an action class found by reflection
 * from the message's type and name. The action is built with the client and the message, then
 * started. For request-style types, the message it returns is sent back to the client as bytes.
 * Any failure becomes a response message carrying a result code, found the same way by name, so
 * the sender still gets a reply.
 */
using System;
using System.Threading.Tasks;
using log4net;
using SyncLib.Messaging.Enum;
using SyncLib.Messaging.Messages;
using SyncLib.Messaging.Messages.Action;
using SyncLib.Messaging.Messages.Response;
using ResponseMessage = SyncLib.Messaging.Messages.ResponseMessage;

namespace SyncLib.Messaging
{
    public class MessageHandler : Base
    {
        #region Public Static Methods

        /// <summary>
        /// Returns at once, because all work runs on a thread-pool task, so callers cannot await or
        /// observe the outcome.
        /// </summary>
        static public void Handle(ISyncClient pClient, Message pMessage)
        {
            Task.Run(() =>
            {
                        try
                        {
                            Log.Debug("Client " + pClient.ID + " : Received message type " + pMessage.Type);
                            // Null means no matching class was found in any assembly searched; the
                            // throw leads into the catch block, which replies with the Error code.
                            dynamic handler = GetMessageActionType(pMessage);
                            if (handler == null)
                            {
                                Log.Debug("Client " + pClient.ID + " : Unable to create handler for " + pMessage.Name);
                                throw new SyncException(ResponseCode.Error, "");
                            }
#region Create Instance
                            // Event and notification actions run without a reply. Request,
                            // subscribe and unsubscribe actions return a message that is
                            // serialized and sent back. A message type with no case here is
                            // resolved but then ignored.
                            switch (pMessage.Type)
                            {
                                case MessageType.Event:
                                (Activator.CreateInstance(handler, pClient, pMessage) as EventAction).Start();
                                    break;
                                case MessageType.Notification:
                                (Activator.CreateInstance(handler, pClient, pMessage) as NotificationAction).Start();
                                    break;
                                case MessageType.Request:
                                pClient.Send((Activator.CreateInstance(handler, pClient, pMessage) as RequestAction).Start().GetBytes());
                                    break;
                                case MessageType.Subscribe:
                                pClient.Send((Activator.CreateInstance(handler, pClient, pMessage) as RequestAction).Start().GetBytes());
                                    break;
                                case MessageType.UnSubscribe:
                                pClient.Send((Activator.CreateInstance(handler, pClient, pMessage) as RequestAction).Start().GetBytes());
                                    break;
                            }
#endregion
                        }
                        catch (Exception ex)
                        {
                            // Keeps Error unless a SyncException supplies its own code, thrown
                            // either directly or wrapped one level deep. Wrapping happens when an
                            // action constructor called through Activator.CreateInstance throws
                            // and its exception arrives inside a TargetInvocationException.
                            ResponseCode code = ResponseCode.Error;
                            if (ex is SyncException)
                            {
                                code = ((SyncException)ex).Code;
                            }
                            else if (ex.InnerException is SyncException)
                            {
                                code = ((SyncException)ex.InnerException).Code;
                            }

                            var rType = GetMessageResponseType(pMessage);
                            if (rType != null)
                            {
                                // Response types need a constructor that takes the original
                                // message ID and the code, so the reply can be matched to its
                                // request.
                                ResponseMessage rMessage = (ResponseMessage)Activator.CreateInstance(rType, pMessage.ID, code);

                                rMessage.TaskID = pMessage.TaskID;
                                pClient.Send(rMessage.GetBytes());
                            }

                            Log.Error("Failed processing message " + pMessage.Name + " with id " + pMessage.ID);
                            Log.Debug(ex);
                        }
            });
        }

        #endregion

        #region Protected Static Methods

        /// <summary>
        /// Searches the client assembly, then the server assembly, then the calling assembly and
        /// mscorlib; Type.GetType returns null on each miss. For example, a Request named Ping is
        /// first looked up as "SyncLib.Messaging.Messages.Action.Request.Ping, SyncLib.Client". The
        /// result is null if all three lookups fail.
        /// </summary>
        static protected dynamic GetMessageActionType(Message pMessage)
                {
                    Type type = Type.GetType("SyncLib.Messaging.Messages.Action." + pMessage.Type + "." + pMessage.Name + ", SyncLib.Client");
                    if (type == null)
                    {
                        type = Type.GetType("SyncLib.Messaging.Messages.Action." + pMessage.Type + "." + pMessage.Name + ", SyncLib.Server");
                    }

                    if (type == null)
                    {
                        type = Type.GetType("SyncLib.Messaging.Messages.Action." + pMessage.Type + "." + pMessage.Name);
                    }

                    return type;
                }

        /// <summary>
        /// Uses the same search order without the message type in the namespace, and falls back to
        /// the generic ACK type when no class matches the name.
        /// </summary>
        static protected dynamic GetMessageResponseType(Message pMessage)
        {
            Type type = Type.GetType("SyncLib.Messaging.Messages.Response." + pMessage.Name + ", SyncLib.Client");
            if (type == null)
            {
                type = Type.GetType("SyncLib.Messaging.Messages.Response." + pMessage.Name + ", SyncLib.Server");
            }

            if (type == null)
            {
                type = Type.GetType("SyncLib.Messaging.Messages.Response." + pMessage.Name);
            }

            if (type == null)
            {
                type = Type.GetType("SyncLib.Messaging.Messages.Response.ACK");
            }

            return type;
        }

        #endregion
    }
}
