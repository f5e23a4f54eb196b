/*
 * Signature of ISyncClient's messageReceived event, which passes the client and the received
 * Message.
 */
using SyncLib.Messaging.Messages;

namespace SyncLib.Messaging
{
	public delegate void MessageReceived(ISyncClient pClient, Message pMessage);
}
