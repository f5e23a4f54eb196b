/*
 * Entity for a file or directory in a workspace, filled from an INodeInfo plus a parent path and a
 * workspace name; timestamps, size and hash are copied only when the info's type is File. Every
 * property setter calls Validate, which replaces null with 0, false or an empty string, so no
 * property reads as null and assigning null stores the default. Validate assigns through those
 * same setters, and each nested call finds one more field filled, so the recursion ends.
 * GetNodeType maps the stored type text, including some lowercase aliases, to NodeType.
 */
using System;
using DB.Entity;

namespace SyncLib.Database
{
    /// <summary>
    /// Represents either an empty directory, or a FileNoode
    /// </summary>
    public class Node : Entity
    {
        public Node()
        {
            Validate();
        }

        public Node(INodeInfo pInfo, string pParentPath, string pWorkspaceName)
        {
            // A null or empty parent is stored as an empty string.
            Parent = String.IsNullOrEmpty(pParentPath) ? "" : pParentPath;
            Path = pInfo.RelativePath;
            ReadOnly = pInfo.ReadOnly;
            Hidden = pInfo.Hidden;
            Type = pInfo.Type.ToString();
            WorkspaceName = pWorkspaceName;

            // For File the info must also implement IFileNode; otherwise the as-casts yield null
            // and the property reads throw.
            if (pInfo.Type == NodeType.File)
            {
                Mtime = (pInfo as IFileNode).LastWriteTimeUtc;
                Ctime = (pInfo as IFileNode).CreationTimeUtc;
                Size = (pInfo as IFileNode).Size;
                Hash = (pInfo as IFileNode).Hash;
            }
            Validate();
        }

        //Backing fields
        private string _WorkspaceName;
        private string _Path;
        private string _Hash;
        private int? _Mtime;
        private int? _Ctime;
        private bool? _Hidden;
        private long? _Size;
        private string _Type;
        private bool? _ReadOnly;
        private string _Parent;

        //Properties
        public string WorkspaceName { get { return _WorkspaceName; } set { _WorkspaceName = value; Validate(); } }
        public string Path { get { return _Path; } set { _Path = value; Validate(); } }
        public string Hash { get { return _Hash; } set { _Hash = value; Validate(); } }
        public int? Mtime { get { return _Mtime; } set { _Mtime = value; Validate(); } }
        public int? Ctime { get { return _Ctime; } set { _Ctime = value; Validate(); } }
        public bool? Hidden { get { return _Hidden; } set { _Hidden = value; Validate(); } }
        public long? Size { get { return _Size; } set { _Size = value; Validate(); } }
        public string Type { get { return _Type; } set { _Type = value; Validate(); } }
        public bool? ReadOnly { get { return _ReadOnly; } set { _ReadOnly = value; Validate(); } }
        public string Parent { get { return _Parent; } set { _Parent = value; Validate(); } }

        /// <summary>
        /// Example: setting Size = null calls Validate, whose Size branch assigns 0; that
        /// assignment calls Validate again, which now finds Size set and moves on.
        /// </summary>
        public void Validate()
        {
            //value types
            if (!Mtime.HasValue)
                Mtime = Mtime ?? 0;
            if (!Ctime.HasValue)
                Ctime = Ctime ?? 0;
            if (!Hidden.HasValue)
                Hidden = Hidden ?? false;
            if (!Size.HasValue)
                Size = Size ?? 0;
            if (!ReadOnly.HasValue)
                ReadOnly = ReadOnly ?? false;

            //nullable types
            if (!Mtime.HasValue)
                Mtime = Mtime ?? 0;

            //references
            if (WorkspaceName == null)
                WorkspaceName = "";
            if (Path == null)
                Path = "";
            if (Hash == null)
                Hash = "";
            if (Type == null)
                Type = "";
            if (Parent == null)
                Parent = "";
        }
        /// <summary>
        /// "file", "folder" and "directory" are mapped to enum names; any other text goes to
        /// Enum.Parse unchanged, so "File" and "Directory" parse, while an empty Type (the Validate
        /// default) throws.
        /// </summary>
        public NodeType GetNodeType()
        {
            var localType = this.Type;
            if (localType == "file")
                localType = "File";
            else if (localType == "folder")
                localType = "Directory";
            else if (localType == "directory")
                localType = "Directory";

            return (NodeType)Enum.Parse(typeof(NodeType), localType);
        }
    }

}
