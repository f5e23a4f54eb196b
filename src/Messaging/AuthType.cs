/*
 * Kinds of authentication party, without explicit numbers: Client is 0, Server is 1 and
 * ServerNotification is 2.
 */
using System.Runtime.Serialization;

namespace SyncLib.Messaging
{
	public enum AuthType
	{
		[EnumMember]
		Client,

		[EnumMember]
		Server,

		[EnumMember]
		ServerNotification,
	}
}
