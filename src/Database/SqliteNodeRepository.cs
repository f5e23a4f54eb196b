using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace SyncLib.Database
{
    /// <summary>
    /// The nodes of a replica's SQLite archive. Deletes are carried out at once.
    /// </summary>
    public class SqliteNodeRepository : NodeRepository
    {
        public SqliteNodeRepository(ArchiveContext context) : base(context) { }

        public override void DeleteByPath(string pPath, string pWorkspace)
        {
            // ExecuteDelete runs in the database at once, without SaveChanges, and does not touch
            // nodes already tracked by the context.
            _eventContext.Nodes.Where(n => n.Path == pPath && n.WorkspaceName == pWorkspace).ExecuteDelete();
        }

        /// <summary>
        /// Deletes the node and every node under it
        /// </summary>
        public override void DeleteTree(string pPath, string pWorkspaceName)
        {
            string prefix = pPath + Path.DirectorySeparatorChar;
            // The separator in the prefix keeps "a/b" from taking "a/bc" along. An empty pPath
            // removes every node of the workspace.
            _eventContext.Nodes
                .Where(n => n.WorkspaceName == pWorkspaceName && (pPath == "" || n.Path == pPath || n.Path.StartsWith(prefix)))
                .ExecuteDelete();
        }

        public override IEnumerable<Node> GetByParent(string pPath, string pWorkspace)
        {
            return Find(n => n.Parent == pPath && n.WorkspaceName == pWorkspace);
        }

        public override IEnumerable<Node> GetByPath(string pPath, string pWorkspace)
        {
            return Find(n => n.Path == pPath && n.WorkspaceName == pWorkspace);
        }

        public override Node GetFirstByParent(string pPath, string pWorkSpace)
        {
            return _eventContext.Nodes.FirstOrDefault(n => n.Parent == pPath && n.WorkspaceName == pWorkSpace);
        }

        public override Node GetFirstByPath(string pPath, string pWorkSpace)
        {
            return _eventContext.Nodes.FirstOrDefault(n => n.Path == pPath && n.WorkspaceName == pWorkSpace);
        }

        public override void DeleteNode(string pPath, string pWorkspace, NodeType pType)
        {
            // Only a directory takes its subtree with it; any other type removes the exact path
            // only.
            if (pType == NodeType.Directory)
                DeleteTree(pPath, pWorkspace);
            else
                DeleteByPath(pPath, pWorkspace);
        }

        /// <summary>
        /// The children of pPath
        /// </summary>
        public override List<Node> GetNewNodes(string pPath, List<string> pAccountNames, string pWorkspaceName)
        {
            return GetByParent(pPath, pWorkspaceName).ToList();
        }

        public override bool Truncate()
        {
            _eventContext.Nodes.ExecuteDelete();
            return true;
        }

        public override Node GetByHashAndSize(string pHash, long pSize, string pWorkspaceName)
        {
            string file = NodeType.File.ToString();
            // Only files match, and Type is stored as the enum name, so it is compared as a
            // string.
            return _eventContext.Nodes.FirstOrDefault(n => n.Hash == pHash && n.Size == pSize && n.WorkspaceName == pWorkspaceName && n.Type == file);
        }
    }
}
