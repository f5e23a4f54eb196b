using System.Collections.Generic;
using DB.Repository;
using SyncLib.Database;

namespace SyncLib.Database {
    /// <summary>
    /// Represents the repository in charge of getting the node objects (folders or files)
    /// It is filled for example based on a initial scan list.
    /// </summary>
    public abstract class NodeRepository : Repository<Node>, INodeRepository
    {
        /// <summary>
        /// This is null when _context is not an ArchiveContext.
        /// </summary>
        protected ArchiveContext _eventContext { get { return _context as ArchiveContext; } }
        protected NodeRepository(ArchiveContext context) : base(context) { }

        /// <summary>
        /// Deletes only the node at this exact path in the workspace.
        /// </summary>
        public abstract void DeleteByPath(string pPath, string pWorkspace);
        /// <summary>
        /// Deletes the node together with everything under it.
        /// </summary>
        public abstract void DeleteTree(string pPath, string pWorkspaceName);
        public abstract IEnumerable<Node> GetByParent(string pPath, string pWorkspace);
        public abstract IEnumerable<Node> GetByPath(string pPath, string pWorkspace);
        public abstract Node GetFirstByParent(string pPath, string pWorkSpace);
        public abstract Node GetFirstByPath(string pPath, string pWorkSpace);
        public abstract void DeleteNode(string pPath, string pWorkspace, NodeType pType);
        public abstract List<Node> GetNewNodes(string pPath, List<string> pAccountNames, string pWorkspaceName);
        /// <summary>
        /// Empties the node store; the result reports whether that was done.
        /// </summary>
        public abstract bool Truncate();
        public abstract Node GetByHashAndSize(string pHash, long pSize, string pWorkspaceName);
    }
}
