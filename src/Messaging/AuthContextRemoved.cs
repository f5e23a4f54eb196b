/*
 * Handler signature that takes the ISyncClient involved when an auth context is removed.
 */
namespace SyncLib.Messaging
{
	public delegate void AuthContextRemoved(ISyncClient pClient);
}
