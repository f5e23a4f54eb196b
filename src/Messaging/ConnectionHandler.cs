/*
 * Signature used by ISyncClient's connected and disconnected events; it passes the concrete
 * SyncClient rather than the interface.
 */
namespace SyncLib.Messaging
{
	public delegate void ConnectionHandler(SyncClient pClient);
}
