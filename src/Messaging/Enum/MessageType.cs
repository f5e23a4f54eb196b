/*
 * Message categories numbered 1 to 6. Event and Subscribe also exist in MessageName, with
 * different numbers, so the two enums share names but not values.
 */
using System.Runtime.Serialization;

namespace SyncLib.Messaging.Enum
{
	public enum MessageType
	{
		[EnumMember]
		Notification = 1,

		[EnumMember]
		Request = 2,

		[EnumMember]
		Response = 3,

		[EnumMember]
		Event = 4,

		[EnumMember]
		Subscribe = 5,

		[EnumMember]
		UnSubscribe = 6,
	}
}
