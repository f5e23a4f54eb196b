/*
 * Reasons a path can fail to sync: case sensitivity, conflicts, invalid characters, local or
 * remote permissions, path length, viruses, changes made during sync and message errors. Values
 * follow declaration order, from CaseSensitivity at 0 to MessageError at 9.
 */
using System.Runtime.Serialization;

namespace SyncLib.Syncing
{
	public enum SyncError
	{
		[EnumMember]
		CaseSensitivity,

		[EnumMember]
		Conflict,

		[EnumMember]
		InvalidCharacters,

		[EnumMember]
		LocalPermissionDenied,

		[EnumMember]
		RemotePermissionDenied,

		[EnumMember]
		PathTooLong,

		[EnumMember]
		Unknown,

		[EnumMember]
		Virus,

		[EnumMember]
		ChangesMadeWhileSyncing,
		
		[EnumMember]
		MessageError,
	}
}
