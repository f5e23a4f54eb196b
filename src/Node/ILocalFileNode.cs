/*
 * A local file node: IFileNode data plus a System.IO FileInfo.
 */
using System.IO;
using SyncLib.Database;

namespace SyncLib.Node
{
	public interface ILocalFileNode : IFileNode, INodeInfo
	{
		FileInfo Info { get; set; }
	}
}
