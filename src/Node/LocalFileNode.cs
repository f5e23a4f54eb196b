/*
 * File node backed by a FileInfo on the local disk. Times, attributes, size and path come from the
 * file system, with times converted to Unix seconds as int. Setting the times or the flags writes
 * them to the file. The content hash exists only in memory. Assigning Path or Size has no effect,
 * since both come from the file.
 */
using log4net;
using SyncLib.Database;
using SyncLib.Utilities;
using System;
using System.IO;

namespace SyncLib.Node
{
    public class LocalFileNode : FileNode, ILocalFileNode
    {
        #region Properties

        /// <summary>
        /// The property is public so callers can attach or replace the file. Until it is set, every
        /// file-backed property below throws a NullReferenceException.
        /// </summary>
        public FileInfo Info { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// This constructor leaves Info null.
        /// </summary>
        public LocalFileNode(IRootNode pRoot) :
            base(pRoot)
        {
        }

        public LocalFileNode(IRootNode pRoot, FileInfo pInfo)
            : base(pRoot) => Info = pInfo;

        public LocalFileNode(INodeInfo nodeInfo, IRootNode pRoot)
            : base(pRoot)
        {
            Info = new FileInfo(pRoot.Path + PathHelper.NormalizeRelativePath(nodeInfo.RelativePath));
        }

        #endregion

        #region Properties

        public override int CreationTimeUtc
        {
            // The Unix time is cast to int so it fits the int timestamp properties.
            get => (int)UnixTimeStamp.DateTimeToUnixTime(Info.CreationTimeUtc);
            set => Info.CreationTimeUtc = UnixTimeStamp.UnixTimeToDateTime(value);
        }

        public override bool Hidden
        {
            get => Info.Attributes.HasFlag(FileAttributes.Hidden);
            set
            {
                // The current attributes are read fresh from disk by path, so bits changed since
                // Info was loaded are kept when the flag is written.
                FileAttributes att = File.GetAttributes(Path);
                if (value)

                {
                    Info.Attributes = att | FileAttributes.Hidden;
                }
                else
                {
                    Info.Attributes = att & ~FileAttributes.Hidden;
                }
            }
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(LocalFileNode));
        public override int LastWriteTimeUtc
        {
            get
            {
                if (Info.Exists)
                {
                    // When the file exists and its local last write time is earlier than the
                    // cutoff below, the time is repaired on disk before it is read. If the
                    // creation time is after the cutoff, it is copied over; otherwise both times
                    // are set to now. For example, an old write time paired with a recent creation
                    // time takes the creation time.
                    if (Info.LastWriteTime < new DateTime(1980, 1, 1))
                    {
                        try
                        {
                            if (Info.CreationTime > new DateTime(1980, 1, 1))
                            {
                                Info.LastWriteTime = Info.CreationTime;
                            }
                            else
                            {
                                Info.LastWriteTime = DateTime.Now;
                                Info.CreationTime = DateTime.Now;
                            }
                        }
                        catch (Exception e)
                        {
                            // A failed repair is only logged; the time returned is whatever the
                            // file still holds.
                            log.Warn("Failed getting last update dstamp: " + e.Message);
                        }
                    }
                }
                // The returned value is UTC, even though the repair above compares local times.
                return (int)UnixTimeStamp.DateTimeToUnixTime(Info.LastWriteTimeUtc);
            }
            set => Info.LastWriteTimeUtc = UnixTimeStamp.UnixTimeToDateTime(value);
        }

        /// <summary>
        /// The hash is never read from or written to the file; it exists only in this object.
        /// </summary>
        string _hash = null;
        public override string Hash
        {
            get => _hash;
            set => _hash = value;
        }

        public override string Path
        {
            get => Info.FullName;

            // Path always comes from Info, so assignments are ignored.
            set { }
        }

        public override bool ReadOnly
        {
            get => Info.Attributes.HasFlag(FileAttributes.ReadOnly);
            set
            {
                // The same read-modify-write as Hidden: current attributes from disk, with only
                // the read-only bit changed.
                FileAttributes att = File.GetAttributes(Path);
                if (value)
                    Info.Attributes = att | FileAttributes.ReadOnly;
                else
                    Info.Attributes = att & ~FileAttributes.ReadOnly;
            }
        }

        /// <summary>
        /// Size is the file's length on disk; assignments are ignored.
        /// </summary>
        public override long Size
        {
            get => Info.Length;

            set { }
        }

        #endregion
    }
}
