/*
 * Declares a single Handle call, which receives the concrete SyncClient and the Message.
 */
using SyncLib.Messaging.Messages;

namespace SyncLib.Messaging
{
	public interface IMessageHandler
	{
		void Handle(SyncClient pClient, Message pMessage);
	}
}
