/*
 * Response outcomes numbered by declaration order, from Success at 0 to TempFileCouldNotBeDeleted
 * at 14, so inserting a member shifts every later value.
 */
namespace SyncLib.Messaging.Enum
{
	public enum ResponseCode
	{
		Success,
		Error,
		UnAuthorized,
		SyncNotFound,
		FileNotFound,
		QuotaExceeded,
		Stolen,
		WorkspaceNotFound,
		AuthenticationFailed,
		DirectoryNotEmpty,
		VirusFound,
		VirusScanningError,
		FileContentDifferent,
		DirectoryNotFound,
        TempFileCouldNotBeDeleted
    }
}
