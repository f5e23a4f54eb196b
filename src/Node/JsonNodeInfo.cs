/*
 * Node info that keeps its paths and attributes as plain stored values, either copied from another
 * INodeInfo or set directly. Each path setter runs Validate, which turns any still-null value
 * among ParentPath, Path and RelativePath into an empty string. Once any one path is assigned,
 * none of the three reads as null. Unlike NodeInfo, paths are stored exactly as given, without
 * normalization and without being deduced from the root.
 */
using System.IO;
using SyncLib.Database;

namespace SyncLib.Node
{
    /// <summary>
    /// Summary description for JsonNodeInfo.
    /// </summary>
    public class JsonNodeInfo : NodeInfo, INodeInfo
    {
        #region Constructors

        /// <summary>
        /// Nothing is assigned, so all three paths stay null until a path setter runs.
        /// </summary>
        public JsonNodeInfo()
        {
        }

        public JsonNodeInfo(SyncLib.Database.INodeInfo pNode)
        {
            // A null source leaves the node empty, with null paths.
            if (pNode != null)
            {
                Root = pNode.Root;
                Type = pNode.Type;

                InitVirtualProperties(pNode);
            }
        }

        /// <summary>
        /// The first path assignment triggers Validate, which fills the other paths with "" before
        /// they are overwritten with the source's values.
        /// </summary>
        private void InitVirtualProperties(INodeInfo pNode)
        {
            Hidden = pNode.Hidden;
            Path = pNode.Path;
            ReadOnly = pNode.ReadOnly;
            RelativePath = pNode.RelativePath;
            ParentPath = pNode.ParentPath;
        }

        /// <summary>
        /// No path setter runs here, so the paths stay null until one is assigned.
        /// </summary>
        public JsonNodeInfo(RootNode pRoot, NodeType pType)
           : base(pRoot, pType)
        { }

        #endregion

        #region Virtual properties

        string _ParentPath;
        public override string ParentPath
        {
            get => _ParentPath;
            // Validate re-enters through the other setters but stops once every path is non-null,
            // because each step fills one null.
            set
            {
                _ParentPath = value;
                Validate();
            }
        }

        public override bool Hidden { get; set; }

        string _Path;
        public override string Path
        {
            get => _Path;
            set
            {
                _Path = value;
                Validate();
            }
        }

        public override bool ReadOnly { get; set; }

        string _RelativePath;
        public override string RelativePath
        {
            get => _RelativePath;
            set
            {
                _RelativePath = value;
                Validate();
            }
        }
        #endregion

        #region Validation

        /// <summary>
        /// It is public, so callers can also run it after building an instance through the
        /// constructor that sets no paths.
        /// </summary>
        public void Validate()
        {
            // ParentPath, Path, RelativePath need to be initialized to non-null, as
            // they are sometimes compared using other string operations that result in
            // null pointer exceptions when one operand is null.

            if (ParentPath == null)
                ParentPath = "";

            if (Path == null)
                Path = "";

            if (RelativePath == null)
                RelativePath = "";

        }

        #endregion
    }
}
