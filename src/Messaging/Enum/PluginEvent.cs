/*
 * Plugin hook points with lower-case names; initialize is 0 and so it is the default.
 */
using System.Runtime.Serialization;

namespace SyncLib.Messaging.Enum
{
	public enum PluginEvent
	{
		[EnumMember]
		initialize,

		[EnumMember]
		beforeSend,

		[EnumMember]
		afterSend,
	}
}
