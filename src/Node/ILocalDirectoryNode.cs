/*
 * A local directory node that joins IDirectoryNode and INodeInfo. Hidden and ReadOnly are declared
 * again with the same types as in INodeInfo, so one public property can serve both.
 */
using SyncLib.Database;

namespace SyncLib.Node
{
	public interface ILocalDirectoryNode : IDirectoryNode, INodeInfo
	{
		bool Hidden { get; set; }

		bool ReadOnly { get; set; }
	}
}
