/*
 * Base for every node kind. It holds the root, the node type and abstract hidden and read-only
 * flags, and derives the relative and parent paths from the absolute path and the root. Both
 * derived paths are computed on first read and cached in fields, so Path and Root need to be set
 * before they are read. Assigning either derived path replaces the cached value. Equality and
 * hashing use the parent path, relative path, type and both flags, so nodes under different roots
 * with the same relative path compare equal.
 */
using SyncLib.Database;
using SyncLib.Utilities;
using System;
using System.Runtime.Serialization;

namespace SyncLib.Node
{
    /// <summary>
    /// Summary description for NodeInfo.
    /// </summary>
    public abstract class NodeInfo : INodeInfo
    {
        #region Properties

        /// <summary>
        /// IgnoreDataMember keeps the root out of data-contract serialization, so a deserialized
        /// node has a null Root until one is assigned.
        /// </summary>
        [IgnoreDataMember]
        public IRootNode Root { get; set; }

        public NodeType Type { get; set; }

        public abstract bool ReadOnly { get; set; }

        public abstract bool Hidden { get; set; }

        #endregion

        #region Constructors

        public NodeInfo()
        {
        }

        public NodeInfo(INodeInfo info)
        {
            Root = info.Root;
            Type = info.Type;

            // The field is set directly, skipping the normalizing Path setter, so the source path
            // is kept exactly as it is.
            _strPath = info.Path;

            // The flags go through the subclass's abstract setters, so for local nodes this writes
            // file attributes.
            SetHidden(info);
            SetReadonly(info);
        }

        private void SetReadonly(INodeInfo info) => ReadOnly = info.ReadOnly;

        private void SetHidden(INodeInfo info) => Hidden = info.Hidden;

        public NodeInfo(IRootNode pRoot, NodeType pType)
        {
            // A null root leaves both Root and Type at their defaults, which drops the given type
            // as well.
            if (pRoot != null)
            {
                Root = pRoot;
                Type = pType;
            }
        }

        #endregion

        #region Virtual paths

        string _strPath;
        public virtual string Path
        {
            get => _strPath;

            // Assigned paths are normalized by PathHelper.NormalizeAbsolutePath; subclasses that
            // override Path do not get this.
            set => _strPath = PathHelper.NormalizeAbsolutePath(value);
        }

        string _strRelativePath;
        public virtual string RelativePath
        {
            get
            {
                // If _strRelativePath hasn't been set,
                // always try to deduce from Path + Root
                if (_strRelativePath == null)
                {
                    // The relative part begins right after the first occurrence of Root.Path
                    // inside Path. For example, root "/data" and path "/data/docs/a.txt" give
                    // index 0 and length 5, which leaves "/docs/a.txt" before normalization.
                    int rootLength = Root != null && !string.IsNullOrEmpty(Root.Path) ?
                        Path.IndexOf(Root.Path, StringComparison.CurrentCulture) + Root.Path.Length : 0;

                    // With no root, or with an empty root path, the whole Path is used as the
                    // relative path.
                    if (rootLength == 0)
                        _strRelativePath = Path;
                    else
                        _strRelativePath = Path.Substring(rootLength);

                    // The result is cached; later changes to Path or Root do not update it unless
                    // RelativePath is assigned again.
                    _strRelativePath = PathHelper.NormalizeRelativePath(_strRelativePath);
                }

                return _strRelativePath;
            }
            set
            {
                _strRelativePath = PathHelper.NormalizeRelativePath(value);
            }
        }

        string _strParentPath;
        public virtual string ParentPath
        {
            get
            {
                // The value is recomputed when nothing is cached, or when the relative path
                // contains a separator. A top-level node therefore keeps any value that was
                // assigned to it.
                if (_strParentPath == null || RelativePath.Contains(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    // A node without a root, or with an empty relative path (root plus "" equals
                    // the root), has no parent.
                    if (Root == null || (Root.Path + RelativePath) == Root.Path)
                    {
                        _strParentPath = "";
                    }
                    else
                    {
                        _strParentPath = "";
                        // The parent is the relative path minus its last segment, with empty
                        // segments skipped. For example, with a backslash separator,
                        // "\docs\sub\a.txt" splits into "", "docs", "sub" and "a.txt". Joining the
                        // non-empty segments before the last one gives "docs\sub".
                        string[] dirs = RelativePath.Split(System.IO.Path.DirectorySeparatorChar);
                        for (int i = 0; i < dirs.Length - 1; i++)
                        {
                            if (!string.IsNullOrEmpty(dirs[i]))
                                _strParentPath += (string.IsNullOrEmpty(_strParentPath) ?
                                   dirs[i] : System.IO.Path.DirectorySeparatorChar + dirs[i]);
                        }
                    }

                    // Even an empty parent goes through NormalizeAbsolutePath, so the stored value
                    // is whatever that helper returns.
                    _strParentPath = PathHelper.NormalizeAbsolutePath(_strParentPath);
                }

                return _strParentPath;
            }
            set
            {
                _strParentPath = PathHelper.NormalizeAbsolutePath(value);
            }
        }
        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is NodeInfo info))
                return false;

            return Equals((INodeInfo)info);
        }

        /// <summary>
        /// The comparison reads the properties, so it can compute and cache the relative and parent
        /// paths of both nodes.
        /// </summary>
        public bool Equals(INodeInfo p)
        {
            if (p == null)
                return false;

            if (p.ParentPath != ParentPath)
                return false;

            if (p.RelativePath != RelativePath)
                return false;

            if (p.Type != Type)
                return false;

            if (p.ReadOnly != ReadOnly)
                return false;

            if (p.Hidden != Hidden)
                return false;

            return true;
        }

        /// <summary>
        /// It mixes the same five values that Equals compares, starting from 17 and multiplying by
        /// 23 at each step, so equal nodes get equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = (hash * 23) ^ ParentPath.GetHashCode();
            hash = (hash * 23) ^ RelativePath.GetHashCode();
            hash = (hash * 23) ^ Type.GetHashCode();
            hash = (hash * 23) ^ ReadOnly.GetHashCode();
            hash = (hash * 23) ^ Hidden.GetHashCode();

            return hash;
        }

        #endregion
    }
}
