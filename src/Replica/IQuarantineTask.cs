/*
 * Moves a path into quarantine using its full and relative path, and removes it by relative path,
 * returning a bool.
 */
namespace SyncLib.Replica
{
    public interface IQuarantineTask
    {
        void MoveToQuarantine(string path,string relativePath);
        bool DeleteFormQuarantine(string relativePath);
    }
}
