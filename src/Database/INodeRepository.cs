/*
 * Declares the stored node index, where lookups and deletes are keyed by a path together with a
 * workspace name.
 */
using System.Collections.Generic;
using DB.Repository;

namespace SyncLib.Database
{
	public interface INodeRepository : IRepository<Node>
	{
		/// <summary>
		/// DeleteNode also takes the node type, while DeleteTree and DeleteByPath take only the
		/// path and the workspace.
		/// </summary>
		void DeleteNode(string pPath, string pWorkspace,NodeType pType);

		void DeleteTree(string pPath, string pWorkspace);

		void DeleteByPath(string pPath, string pWorkspace);

		/// <summary>
		/// The GetBy methods return every matching node, while the GetFirstBy methods return a
		/// single Node.
		/// </summary>
		IEnumerable<Node> GetByParent(string pPath, string pWorkspace);

		IEnumerable<Node> GetByPath(string pPath, string pWorkspace);

		Node GetFirstByParent(string pPath, string pWorkspace);

		Node GetFirstByPath(string pPath, string pWorkspace);

		List<Node> GetNewNodes(string pPath, List<string> pAccountName, string pWorkspaceName);

		bool Truncate();

        /// <summary>
        /// Matches a node by content hash and size within one workspace rather than by path.
        /// </summary>
        Node GetByHashAndSize(string pHash,long pSize, string pWorkspaceName);
	}
}
