/*
 * Result of handling one sync action: success, kinds of failure, and conflict cases split by local
 * or remote side and by file or directory. Success through ClientDisconnected take the values 0 to
 * 21 in declaration order.
 */
namespace SyncLib.Syncing
{
	public enum SyncHandleResult
	{
		Success,
		Failed,
		ConflictLocalNewFileAlreadyExists,
		ConflictRemoteNewFileAlreadyExists,
		ConflictLocalNewDirectoryAlreadyExists,
		ConflictRemoteNewDirectoryAlreadyExists,
		ConflictLocalDeleteFileDoesntExists,
		ConflictRemoteDeleteFileDoesntExists,
		ConflictLocalDeleteDirectoryDoesntExists,
		ConflictRemoteDeleteDirectoryDoesntExists,
		DeleteFailed,
		NewFailed,
		ProperiesUpdatedFailed,
		DataUpdatedFailed,
		FailedPath,
		PermissionsDenied,
		PathTooLong,
		InvalidCharacters,
		FileNotFound,
		ResponseMessageError,
		SyncCanceled,
		ClientDisconnected,
		/// <summary>
		/// Pinned at 65535, so members added above it keep their implicit numbering without
		/// shifting Unknown.
		/// </summary>
		Unknown = 65535
	}
}
