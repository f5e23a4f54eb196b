/*
 * Shape shared by nodes: path, parent path, relative path, root, type, hidden and read-only flags,
 * and declared value equality.
 */
namespace SyncLib.Database
{
	public interface INodeInfo
	{
		bool Hidden { get; set; }

		string ParentPath { get; set; }

		string Path { get; set; }

		bool ReadOnly { get; set; }

		string RelativePath { get; set; }

		IRootNode Root { get; set; }

		NodeType Type { get; set; }

		bool Equals(INodeInfo p);

		bool Equals(object obj);

		int GetHashCode();
	}
}
