/*
 * Location kinds are numbered from 1; an unset value is 0 and matches no member.
 */
using System.Runtime.Serialization;

namespace SyncLib.Messaging.Enum
{
	public enum LocationType
	{
		[EnumMember]
		Desktop = 1,

		[EnumMember]
		Browser = 2,

		[EnumMember]
		Server = 3,
	}
}
