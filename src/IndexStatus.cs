/*
 * Index states: not complete, indexed, or indexing now; Incomplete is 0.
 */
namespace SyncLib
{
    public enum IndexStatus
    {
        Incomplete,
        Indexed,
        Indexing
    }
}
