/*
 * Connection states are numbered from 1, so the default value 0 matches no named state.
 */
using System.Runtime.Serialization;

namespace SyncLib.Messaging.Enum
{
	public enum ConnectionStatus
	{
		[EnumMember]
		Connected = 1,

		[EnumMember]
		Connecting = 2,

		[EnumMember]
		Disconnected = 3,
	}
}
