/*
 * Directory node backed by a DirectoryInfo on the local disk. The hidden and read-only flags are
 * read from and written to the directory's attributes, and Path comes from the info's full name.
 * The static helpers wrap arrays of DirectoryInfo or FileInfo objects into lists of nodes bound to
 * one root.
 */
using SyncLib.Database;
using SyncLib.Utilities;
using System.Collections.Generic;
using System.IO;

namespace SyncLib.Node
{
    public class LocalDirectoryNode : DirectoryNode, ILocalDirectoryNode
    {
        #region Properties
        /// <summary>
        /// Every property below reads the directory's attributes or full name through this object.
        /// </summary>
        DirectoryInfo Info { get; set; }
        #endregion

        #region Constructors

        public LocalDirectoryNode(IRootNode pRoot)
            : base(pRoot)
        {
            // Built from the root alone, the node stands for the root directory itself.
            Info = new DirectoryInfo(pRoot.Path);
        }

        public LocalDirectoryNode(IRootNode pRoot, DirectoryInfo pInfo)
            : base(pRoot) => Info = pInfo;

        public LocalDirectoryNode(INodeInfo nodeInfo, IRootNode pRoot) : base(pRoot)
        {
            // No separator is inserted, so the root path and the normalized relative path are
            // joined exactly as they come.
            Info = new DirectoryInfo(pRoot.Path + PathHelper.NormalizeRelativePath(nodeInfo.RelativePath));
        }

        #endregion

        #region Properties

        public override bool Hidden
        {
            get => Info.Attributes.HasFlag(FileAttributes.Hidden);
            set
            {
                // Attributes are written only when the flag actually changes, and the other
                // attribute bits are kept.
                if (value && !Info.Attributes.HasFlag(FileAttributes.Hidden))
                    Info.Attributes |= FileAttributes.Hidden;
                else if (!value && Info.Attributes.HasFlag(FileAttributes.Hidden))
                    Info.Attributes &= ~FileAttributes.Hidden;
            }
        }

        /// <summary>
        /// Trailing separators are trimmed, so "C:\data\" and "C:\data" both read as "C:\data".
        /// </summary>
        public override string Path => Info.FullName.TrimEnd('/', '\\');

        public override bool ReadOnly
        {
            get => Info.Attributes.HasFlag(FileAttributes.ReadOnly);
            set
            {
                // As with Hidden, the other attribute bits survive and nothing is written when the
                // flag already matches.
                if (value && !Info.Attributes.HasFlag(FileAttributes.ReadOnly))
                    Info.Attributes |= FileAttributes.ReadOnly;
                else if (!value && Info.Attributes.HasFlag(FileAttributes.ReadOnly))
                    Info.Attributes &= ~FileAttributes.ReadOnly;
            }
        }

        #endregion

        #region Equality

        public bool Equals(IRootNode p) => base.Equals(p);

        #endregion

        #region Static Method

        /// <summary>
        /// Convert a DirectoryInfo[] to directory nodes
        /// </summary>
        public static List<IDirectoryNode> GetDirectoryNodes(RootNode pRoot, DirectoryInfo[] pDirectories)
        {
            // Each DirectoryInfo becomes a LocalDirectoryNode on the given root, in input order.
            // An empty array gives an empty list.
            List<IDirectoryNode> lstFiles = new List<IDirectoryNode>();
            foreach (DirectoryInfo info in pDirectories)
                lstFiles.Add(new LocalDirectoryNode(pRoot, info));

            return lstFiles;
        }

        public static List<IFileNode> GetFileNodes(RootNode pRoot, FileInfo[] pFileInfos)
        {
            // Each FileInfo becomes a LocalFileNode on the given root, in input order. An empty
            // array gives an empty list.
            List<IFileNode> lstFiles = new List<IFileNode>();
            foreach (FileInfo info in pFileInfos)
                lstFiles.Add(new LocalFileNode(pRoot, info));


            return lstFiles;
        }

        #endregion
    }
}
