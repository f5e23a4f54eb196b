/*
 * Performs file operations inside a local replica's root folder and runs the background indexing
 * of change events for that replica. FileSystemHelper covers several kinds of work: reading byte
 * ranges, listing and deleting entries, and copying remote metadata onto local nodes. It can also
 * rebuild a file in a hidden temp file, either by pulling chunks from a remote replica or by
 * applying an rsync delta to the local copy; the result is virus-scanned and hash-checked before
 * it replaces the target. LocalReplica is an abstract base holding the root, archive, path filter
 * and a blocking queue of event batches. A background task drains that queue, merges waiting
 * batches and passes them to the archive, with a static counter that limits indexing across all
 * instances.
 */
using DB.Context;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SyncLib.Archive;
using SyncLib.Database;
using SyncLib.Messaging.Enum;
using SyncLib.Node;
using SyncLib.Utilities;
using Unity;
using NomadeskLibrsync.NomadeskFile;
using NomadeskLibrsync;

namespace SyncLib.Replica
{
    /// <summary>
    /// The constructor creates the temp directory at once, so building a helper throws
    /// SyncException when that folder cannot be created.
    /// </summary>
    public class FileSystemHelper : IFileSystemActions
    {
        /// <summary>
        /// Used as a plain string prefix in "{TempDirectoryPath}{hash}.sync", so it must end with a
        /// directory separator for temp files to land inside the folder.
        /// </summary>
        private string TempDirectoryPath { get; set; }
        private ILocalReplica Replica { get; set; }
        private IArchive ReplicaArchive { get; set; }
        private readonly ILog log = LogManager.GetLogger(typeof(FileSystemHelper));
        /// <summary>
        /// The archive and temp path are captured here once, while Root is read from the replica
        /// again on every call.
        /// </summary>
        public FileSystemHelper(ILocalReplica pReplica)
        {
            Replica = pReplica;
            ReplicaArchive = pReplica.Archive;
            TempDirectoryPath = pReplica.TempDirectoryPath;
            CreateTempDirectoryFolderIfNonExists();
        }
        /// <summary>
        /// Only checks that the root folder exists: on success Item2 is the workspace name, on
        /// failure it is a readable error message.
        /// </summary>
        public Tuple<bool, string> SyncRequest(string pWorkspaceName)
        {
            if (!Directory.Exists(Replica.Root.Path))
                return new Tuple<bool, string>(false, $"The folder of workspace {pWorkspaceName} does not exist: {Replica.Root.Path}");
            return new Tuple<bool, string>(true, pWorkspaceName);
        }

        /// <summary>
        /// Returns exactly pEndByte - pStartByte bytes for the half-open range [pStartByte,
        /// pEndByte). Callers such as AddFile clamp the end to the file size, because any part of
        /// the range past the end of the file stays zero in the buffer.
        /// </summary>
        public byte[] GetFile(IFileNode pNode, long pStartByte, long pEndByte)
        {
            var buffer = new byte[pEndByte - pStartByte];
            using FileStream stream = new(pNode.Path, FileMode.Open, FileAccess.Read);
            stream.Position = pStartByte;
            int length = 0;
            // Read may return fewer bytes than requested, so the loop keeps reading until the
            // buffer is full or the stream has no more data.
            do
            {
                length += stream.Read(buffer, length, buffer.Length - length);
            }
            while (length != buffer.Length && stream.Position < stream.Length);
            return buffer;
        }
        /// <summary>
        /// First tries the shortcut copy. Otherwise it downloads the node in chunks into a temp
        /// file. Then it checks for cancellation, runs the virus scan and verifies the hash. Only
        /// after all three succeed is the target replaced and the remote timestamps and attributes
        /// copied onto it.
        /// </summary>
        public void AddFile(IFileNode pNode, IReplica pRemoteReplica, IVirusScanningTask pVirusScan, Action LoadCompleted = null, IFileNode pShortcutCandidate = null)
        {
            string replicaRootPath = Replica.Root.Path;
            string fullPath = PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pNode.RelativePath);
            // ShortcutFileSync copies a local file with the same hash and returns true. On false
            // the method falls through to a full download, and a missing candidate file throws
            // FileNotFound.
            if (pShortcutCandidate != null && ShortcutFileSync(pShortcutCandidate, pNode))
                return;
            // Hashing the full path gives each target one fixed temp name, so a leftover from an
            // earlier failed or cancelled attempt is found and removed below.
            string tempFile = $"{TempDirectoryPath}{MD5.Generate(fullPath)}.sync";
            string dir = Path.GetDirectoryName(fullPath);
            // Hands the local token to the remote replica so its chunk reads see the same
            // cancellation.
            pRemoteReplica.SyncCancellationToken = Replica.SyncCancellationToken;
            // AddFile does not create parent folders; the directory must already exist, or
            // DirectoryNotFound is raised.
            if (!Directory.Exists(dir))
            {
                throw new SyncException(ResponseCode.DirectoryNotFound, "");
            }
            if (File.Exists(tempFile))
            {
                try
                {
                    File.Delete(tempFile);
                }
                catch (Exception ex)
                {
                    throw new SyncException(ResponseCode.TempFileCouldNotBeDeleted, ex.Message);
                }
            }
            // Chunks are 10,000,000 bytes. For a 25,000,000-byte node the requests are [0,10M),
            // [10M,20M) and [20M,25M), and the loop breaks after the third. A 0-byte node requests
            // [0,0), writes nothing and breaks on the first pass.
            var chunkSize = 10000000;
            long totalBytesCopied = 0;
            long endByte = 0;
            using (FileStream fileStream = new FileStream(tempFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
            {
                // Hidden is set right after creation so a partly written download is not shown in
                // the workspace folder.
                File.SetAttributes(tempFile, FileAttributes.Hidden);
                do
                {
                    // totalBytesCopied grows by a whole chunk each pass, which equals the start of
                    // the next range because every chunk except the last is exactly chunkSize
                    // long.
                    fileStream.Position = totalBytesCopied;
                    endByte = (endByte + chunkSize) <= pNode.Size ? endByte + chunkSize : pNode.Size;
                    var fileChunk = pRemoteReplica.GetFile(pNode, totalBytesCopied, endByte);
                    totalBytesCopied += chunkSize;
                    fileStream.Write(fileChunk, 0, fileChunk.Length);
                    // The callback fires once per chunk, not once at the end, so callers can use
                    // it as progress.
                    if (LoadCompleted != null)
                        LoadCompleted();
                    if (endByte >= pNode.Size)
                        break;
                } while (!Replica.SyncCancellationToken.IsCancellationRequested);
            }
            // Throws OperationCanceledException before the scan, so a partial file is never
            // scanned, verified or moved into place.
            Replica.SyncCancellationToken.ThrowIfCancellationRequested();
            var scanningResult = pVirusScan.Scan(tempFile, pNode.RelativePath);
            // Only VirusDetected aborts; any other scan result lets the file continue to the hash
            // check.
            if (scanningResult == VirusScanResult.VirusDetected)
            {
                throw new VirusException(scanningResult);
            }
            // The check fails only when the node carries a hash; VerifyFileHash accepts any
            // content for a node whose hash is empty or whitespace.
            if (!VerifyFileHash(tempFile, pNode))
            {
                throw new SyncException(ResponseCode.FileContentDifferent, "");
            }
            try
            {
                // An existing target is overwritten by copy and the temp file removed afterwards;
                // a new target is moved, which needs no second write.
                if (File.Exists(fullPath))
                {
                    File.Copy(tempFile, fullPath, true);
                    File.Delete(tempFile);
                }
                else
                    File.Move(tempFile, fullPath);
            }
            catch (IOException ioException)
            {
                // IOException messages containing "virus" are turned into VirusException, so a
                // file blocked during the final write is reported like a scan hit; other IO errors
                // propagate unchanged.
                if (ioException.Message.ToLower().Contains("virus"))
                {
                    throw new VirusException(VirusScanResult.VirusDetected);
                }
                else
                    throw;
            }
            // A fresh LocalFileNode is built for the written file so the remote creation time,
            // write time, Hidden and ReadOnly flags are applied to the new content.
            UpdateNode(new LocalFileNode(new LocalRootNode(new DirectoryInfo(Replica.Root.Path)), new FileInfo(fullPath)), pNode);
        }
        /// <summary>
        /// Follows the same download, scan, verify and replace pipeline as AddFile. A missing
        /// folder is reported as FileNotFound rather than DirectoryNotFound. Failures deleting the
        /// temp file and IO errors on the final replace propagate without translation.
        /// </summary>
        public void UpdateFile(IFileNode pNode, IReplica pRemoteReplica, IVirusScanningTask pVirusScan, Action LoadCompleted = null, IFileNode pShortcutCandidate = null)
        {
            string replicaRootPath = Replica.Root.Path;
            string fullPath = PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pNode.RelativePath);
            if (pShortcutCandidate != null && ShortcutFileSync(pShortcutCandidate, pNode))
                return;
            string tempFile = $"{TempDirectoryPath}{MD5.Generate(fullPath)}.sync";
            string dir = Path.GetDirectoryName(fullPath);
            pRemoteReplica.SyncCancellationToken = Replica.SyncCancellationToken;
            if (!Directory.Exists(dir))
            {
                throw new SyncException(ResponseCode.FileNotFound, "");
            }
            // Same 10,000,000-byte chunking as AddFile; for example a 12,000,000-byte node is
            // fetched as [0,10M) then [10M,12M).
            var chunkSize = 10000000;
            long totalBytesCopied = 0;
            long endByte = 0;
            if (File.Exists(tempFile))
            {
                // A failure here propagates as the raw IO exception, not as a SyncException.
                File.Delete(tempFile);
            }
            using (var fileStream = new FileStream(tempFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
            {
                File.SetAttributes(tempFile, FileAttributes.Hidden);
                do
                {
                    fileStream.Position = totalBytesCopied;
                    endByte = (endByte + chunkSize) <= pNode.Size ? endByte + chunkSize : pNode.Size;
                    var fileChunk = pRemoteReplica.GetFile(pNode, totalBytesCopied, endByte);
                    totalBytesCopied += chunkSize;
                    fileStream.Write(fileChunk, 0, fileChunk.Length);
                    if (LoadCompleted != null)
                        LoadCompleted();
                    if (endByte >= pNode.Size)
                        break;
                } while (!Replica.SyncCancellationToken.IsCancellationRequested);
            }
            Replica.SyncCancellationToken.ThrowIfCancellationRequested();
            var scanningResult = pVirusScan.Scan(tempFile, pNode.RelativePath);
            if (scanningResult == VirusScanResult.VirusDetected)
            {
                throw new VirusException(scanningResult);
            }
            if (!VerifyFileHash(tempFile, pNode))
            {
                throw new SyncException(ResponseCode.FileContentDifferent, "");
            }
            // Here the final copy or move has no virus-message translation, unlike AddFile.
            if (File.Exists(fullPath))
            {
                File.Copy(tempFile, fullPath, true);
                File.Delete(tempFile);
            }
            else
                File.Move(tempFile, fullPath);
            UpdateNode(new LocalFileNode(new LocalRootNode(new DirectoryInfo(Replica.Root.Path)), new FileInfo(fullPath)), pNode);
        }

        /// <summary>
        /// Delegates to the delta overload with a newly constructed NmdFileDelta.
        /// </summary>
        public void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, IVirusScanningTask pVirusScan, Action LoadCompleted = null)
        {
           UpdateFileRsync(pNode, pRemoteReplica, pVirusScan, new NmdFileDelta(), LoadCompleted);
        }

        /// <summary>
        /// Builds the new file content from the current local file plus the given delta, so the
        /// local file at fullPath must already exist as the basis. The result goes through the same
        /// scan, hash check and replace steps as the download paths.
        /// </summary>
        public void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, IVirusScanningTask pVirusScan, NmdFileDelta delta,  Action LoadCompleted = null)
        {
            string replicaRootPath = Replica.Root.Path;

            string fullPath = PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pNode.RelativePath);
            string tempFile = $"{TempDirectoryPath}{MD5.Generate(fullPath)}.sync";
            string dir = Path.GetDirectoryName(fullPath);

            pRemoteReplica.SyncCancellationToken = Replica.SyncCancellationToken;
            if (!Directory.Exists(dir))
            {
                throw new SyncException(ResponseCode.FileNotFound, "");
            }

            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }
            using Stream deltaStream = NomadeskLibrsync.NomadeskLibrsync.GetChangesFromPath(fullPath, delta);
            // Hidden temp file opened for writing while others may read it, as in AddFile.
            using (FileStream fileStream = new FileStream(tempFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
            {
                File.SetAttributes(tempFile, FileAttributes.Hidden);

                int total = 0;
                var chunkSize = 4096;
                // Copies the delta output in 4096-byte blocks until the stream is exhausted or
                // cancellation is requested; the loop relies on the stream exposing Position and
                // Length.
                while (deltaStream.Position < deltaStream.Length && !Replica.SyncCancellationToken.IsCancellationRequested)
                {
                    byte[] buffer = new byte[chunkSize];
                    // Only bytesRead bytes are written, so a short final read does not append
                    // stale buffer contents.
                    int bytesRead = deltaStream.Read(buffer, 0, chunkSize);
                    total += bytesRead;
                    fileStream.Write(buffer, 0, bytesRead);
                }
                fileStream.Flush();
            }
            // Releases the delta stream before the target is overwritten below, instead of waiting
            // for the using declaration at method exit.
            deltaStream.Dispose();
            Replica.SyncCancellationToken.ThrowIfCancellationRequested();

            var scanningResult = pVirusScan.Scan(tempFile, pNode.RelativePath);
            if (scanningResult == VirusScanResult.VirusDetected)
            {
                throw new VirusException(scanningResult);
            }
            if (!VerifyFileHash(tempFile, pNode))
            {
                throw new SyncException(ResponseCode.FileContentDifferent, "");
            }
            if (File.Exists(fullPath))
            {
                File.Copy(tempFile, fullPath, true);
                File.Delete(tempFile);
            }
            else
                File.Move(tempFile, fullPath);
            UpdateNode(new LocalFileNode(new LocalRootNode(new DirectoryInfo(Replica.Root.Path)), new FileInfo(fullPath)), pNode);
        }
        /// <summary>
        /// Lists only the files directly inside the folder, not recursively, and converts them into
        /// nodes relative to a fresh root built from Replica.Root.Path. A missing folder makes
        /// Directory.GetFiles throw.
        /// </summary>
        public List<IFileNode> GetFiles(string pRelativePath)
        {
            string replicaRootPath = Replica.Root.Path;
            string[] filesInDirectory = System.IO.Directory.GetFiles(PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pRelativePath));
            List<FileInfo> fileInfos = new List<FileInfo>();
            foreach (string filePath in filesInDirectory)
            {
                fileInfos.Add(new FileInfo(filePath));
            }
            return LocalDirectoryNode.GetFileNodes(new LocalRootNode(new DirectoryInfo(Replica.Root.Path)), fileInfos.ToArray());
        }
        /// <summary>
        /// Same as GetFiles but for immediate subdirectories.
        /// </summary>
        public List<IDirectoryNode> GetDirectories(string pRelativePath)
        {
            string replicaRootPath = Replica.Root.Path;
            string[] subdirectories = Directory.GetDirectories(PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pRelativePath));
            List<DirectoryInfo> directoryInfos = new List<DirectoryInfo>();
            foreach (string directoryPath in subdirectories)
            {
                directoryInfos.Add(new DirectoryInfo(directoryPath));
            }
            return LocalDirectoryNode.GetDirectoryNodes(new LocalRootNode(new DirectoryInfo(Replica.Root.Path)), directoryInfos.ToArray());
        }
        /// <summary>
        /// Makes sure the directory exists, then copies the remote node's Hidden and ReadOnly flags
        /// onto it.
        /// </summary>
        public void AddDirectory(IDirectoryNode pNode)
        {
            string replicaRootPath = Replica.Root.Path;
            string fullPath = PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pNode.RelativePath);

            // Check if the full path excluding the last directory is accessible
            try
            {
                Directory.GetParent(fullPath);
            }
            catch (DirectoryNotFoundException)
            {
                throw new SyncException(ResponseCode.FileNotFound, "");
            }

            DirectoryInfo directoryInfo;
            // An existing folder is reused, so adding the same directory twice succeeds;
            // Directory.CreateDirectory also creates any missing parent folders.
            if (Directory.Exists(fullPath))
            {
                directoryInfo = new DirectoryInfo(fullPath);
            }
            else
            {
                directoryInfo = Directory.CreateDirectory(fullPath);
            }
            LocalDirectoryNode localDirectoryNode = new LocalDirectoryNode(new LocalRootNode(new DirectoryInfo(Replica.Root.Path)), directoryInfo);
            // For directories UpdateNode copies only Hidden and ReadOnly, because timestamps are
            // applied to files alone.
            UpdateNode(localDirectoryNode, pNode);
        }
        /// <summary>
        /// Re-reads the node at pNode's relative path from disk, choosing file or directory by
        /// pNode.Type, and applies pNode's own metadata to it.
        /// </summary>
        public void UpdateNode(INodeInfo pNode)
        {
            string replicaRootPath = Replica.Root.Path;
            string fullPath = PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pNode.RelativePath);
            INodeInfo nodeInfo = null;
            if (pNode.Type == NodeType.File)
            {
                nodeInfo = new LocalFileNode(new LocalRootNode(new DirectoryInfo(Replica.Root.Path)), new FileInfo(fullPath));
            }
            else
            {
                nodeInfo = new LocalDirectoryNode(new LocalRootNode(new DirectoryInfo(Replica.Root.Path)), new DirectoryInfo(fullPath));
            }
            // The existence check accepts either a file or a directory at the path, whatever
            // pNode.Type says.
            if (nodeInfo == null || !NodeExistsFullPath(fullPath))
            {
                throw new SyncException(ResponseCode.FileNotFound, "");
            }
            UpdateNode(nodeInfo, pNode);
        }
        /// <summary>
        /// Copies metadata from the remote node onto the local one. When Type is File both
        /// arguments must be FileNode instances, because the as-casts give null otherwise.
        /// </summary>
        public void UpdateNode(INodeInfo pNode, INodeInfo pRemoteNode)
        {

            if (pNode.Type == NodeType.File)
            {
                (pNode as FileNode).CreationTimeUtc = (pRemoteNode as FileNode).CreationTimeUtc;
                (pNode as FileNode).LastWriteTimeUtc = (pRemoteNode as FileNode).LastWriteTimeUtc;
            }
            pNode.Hidden = pRemoteNode.Hidden;
            pNode.ReadOnly = pRemoteNode.ReadOnly;
        }
        /// <summary>
        /// Checks the kind the node declares: a file node is not found when a directory exists at
        /// that path, and the reverse.
        /// </summary>
        public bool NodeExists(INodeInfo pNode)
        {
            string replicaRootPath = Replica.Root.Path;
            string fullPath = PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pNode.RelativePath);

            return pNode.Type == NodeType.File ? File.Exists(fullPath) : Directory.Exists(fullPath);
        }
        /// <summary>
        /// Takes only a path, so a file or a directory there both count as existing.
        /// </summary>
        public bool NodeExists(string pRelativePath)
        {
            string replicaRootPath = Replica.Root.Path;
            string fullPath = PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pRelativePath);
            return NodeExistsFullPath(fullPath);
        }
        private bool NodeExistsFullPath(string pFullPath)
        {
            return File.Exists(pFullPath) ? true : Directory.Exists(pFullPath);
        }
        /// <summary>
        /// The directory test runs first, so a path that is a directory always yields a
        /// LocalDirectoryNode. Unlike most methods here, the node is built on Replica.Root.Root.
        /// </summary>
        public INodeInfo GetNode(string pRelativePath)
        {
            string replicaRootPath = Replica.Root.Path;
            string fullPath = PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pRelativePath);
            if (Directory.Exists(fullPath))
            {
                return new LocalDirectoryNode(Replica.Root.Root, new DirectoryInfo(fullPath));
            }
            else if (File.Exists(fullPath))
            {
                return new LocalFileNode(Replica.Root.Root, new FileInfo(fullPath));
            }
            else
                throw new SyncException(ResponseCode.FileNotFound, "");
        }
        /// <summary>
        /// Returns files first, then subdirectories, of the folder only, not recursively. Each
        /// entry is re-checked on disk, so entries removed between listing and checking are
        /// silently skipped.
        /// </summary>
        public List<INodeInfo> GetNodes(string pRelativePath)
        {
            string replicaRootPath = Replica.Root.Path;
            string fullPath = PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pRelativePath);
            List<string> files = new List<string>(Directory.GetFiles(fullPath));
            files.AddRange(new List<string>(Directory.GetDirectories(fullPath)));
            List<INodeInfo> nodes = new List<INodeInfo>();
            foreach (string file in files)
            {
                if (Directory.Exists(file))
                {
                    nodes.Add(new LocalDirectoryNode(Replica.Root.Root, new DirectoryInfo(file)));
                }
                else if (File.Exists(file))
                {
                    nodes.Add(new LocalFileNode(Replica.Root.Root, new FileInfo(file)));
                }
            }
            return nodes;
        }

        /// <summary>
        /// Throws FileNotFound when no file exists at the path, including when a directory is there
        /// instead.
        /// </summary>
        public IFileNode GetFileNode(string pRelativePath)
        {
            string replicaRootPath = Replica.Root.Path;
            string fullPath = PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pRelativePath);
            if (File.Exists(fullPath))
            {
                return new LocalFileNode(Replica.Root.Root, new FileInfo(fullPath));
            }
            else
                throw new SyncException(ResponseCode.FileNotFound, "");
        }
        /// <summary>
        /// Missing directories are also reported with ResponseCode.FileNotFound.
        /// </summary>
        public IDirectoryNode GetDirectoryNode(string pRelativePath)
        {
            string replicaRootPath = Replica.Root.Path;
            string fullPath = PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pRelativePath);
            if (System.IO.Directory.Exists(fullPath))
            {
                return new LocalDirectoryNode(Replica.Root.Root, new DirectoryInfo(fullPath));
            }
            else
                throw new SyncException(ResponseCode.FileNotFound, "");
        }
        /// <summary>
        /// Deleting a target that is already gone returns silently. ReadOnly is cleared first
        /// because .NET refuses to delete read-only files. Directory deletion is non-recursive, and
        /// the path is resolved from Replica.Root.Root.Path.
        /// </summary>
        public void Delete(string pRelativePath, NodeType pNodeType)
        {
            string replicaRootPath = Replica.Root.Root.Path;
            string fullPath = PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pRelativePath);
            try
            {
                if (pNodeType == NodeType.File)
                {
                    if (!File.Exists(fullPath))
                        return;
                    FileAttributes attributes = File.GetAttributes(fullPath);
                    if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        File.SetAttributes(fullPath, attributes & ~FileAttributes.ReadOnly);
                    }
                    File.Delete(fullPath);
                }
                else
                {
                    if (!Directory.Exists(fullPath))
                        return;
                    // Without a filter any entry blocks deletion. With a filter only entries for
                    // which Filter(s, true) returns false block it; the first clause is false
                    // whenever a filter is set, so the decision falls to the second.
                    if ((Replica.PathFilter == null && Directory.EnumerateFileSystemEntries(fullPath).Any()) ||
                        Directory.EnumerateFileSystemEntries(fullPath).Any(s => !Replica.PathFilter.Filter(s, true)))
                    {
                        throw new SyncException(ResponseCode.DirectoryNotEmpty, $"The directory \"{pRelativePath}\" to be deleted is not empty");
                    }
                    // File.GetAttributes and File.SetAttributes also work on directory paths, so
                    // the read-only flag is cleared the same way.
                    FileAttributes attributes = File.GetAttributes(fullPath);
                    if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        File.SetAttributes(fullPath, attributes & ~FileAttributes.ReadOnly);
                    }
                    // Directory.Delete is non-recursive, so any entry still present makes it throw
                    // IOException, which the last catch turns into ResponseCode.Error.
                    Directory.Delete(fullPath);
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                throw new SyncException(ResponseCode.FileNotFound, "");
            }
            catch (SyncException)
            {
                throw;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw new SyncException(ResponseCode.Error, ex.Message);
            }
        }
        /// <summary>
        /// Creates the temp folder as hidden. A failure is logged and rethrown as a SyncException
        /// with an empty message, which aborts construction of the helper.
        /// </summary>
        private void CreateTempDirectoryFolderIfNonExists()
        {
            try
            {
                if (!Directory.Exists(TempDirectoryPath))
                    Directory.CreateDirectory(TempDirectoryPath).Attributes = System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory;
            }
            catch (Exception ex)
            {
                log.Error("Failed to create temp directory: " + ex.Message);
                throw new SyncException(ResponseCode.Error, "");
            }
        }
        /// <summary>
        /// Computes the rsync signature of the current local file; GetFileDelta takes a signature
        /// like this together with a file to produce an NmdFileDelta.
        /// </summary>
        public NmdFileSignature GetFileSignature(string pRelativePath)
        {
            string replicaRootPath = Replica.Root.Root.Path;
            string fullPath = PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pRelativePath);
            using (FileStream fileStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
            {
                return NomadeskLibrsync.NomadeskLibrsync.ComputeSignature(fileStream);
            }

        }

        /// <summary>
        /// Computes the delta that turns the file described by the signature into the local file at
        /// pRelativePath; UpdateFileRsync applies such a delta.
        /// </summary>
        public NmdFileDelta GetFileDelta(string pRelativePath, NmdFileSignature signature)
        {
            string replicaRootPath = Replica.Root.Root.Path;
            string fullPath = PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pRelativePath);

            using (FileStream fileStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
            {
                return NomadeskLibrsync.NomadeskLibrsync.ComputeDelta(signature, fileStream);
            }
        }

        /// <summary>
        /// Reuses a local file whose content already matches the target's hash instead of
        /// downloading it. On a match the candidate is copied over the target, remote metadata is
        /// applied and true is returned. On a mismatch nothing is touched.
        /// </summary>
        public bool ShortcutFileSync(IFileNode pShortcutCandidateNode, IFileNode pTargetNode)
        {
            if (!File.Exists(pShortcutCandidateNode.Path))
            {
                throw new SyncException(ResponseCode.FileNotFound, "");
            }

            string replicaRootPath = Replica.Root.Path;
            string fullPath = PathHelper.NormalizeAbsolutePath(replicaRootPath + Path.DirectorySeparatorChar + pTargetNode.RelativePath);

            // Hashes are compared after trimming, with ordinal, case-sensitive string equality.
            if (HashCalculator.CalculateHashForFile(pShortcutCandidateNode.Path).Trim() == pTargetNode.Hash.Trim())
            {
                File.Copy(pShortcutCandidateNode.Path, fullPath, true);
                UpdateNode(new LocalFileNode(new LocalRootNode(new DirectoryInfo(Replica.Root.Path)), new FileInfo(fullPath)), pTargetNode);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts any content when the source node has no hash; otherwise compares the trimmed
        /// hash of the written file with the node's trimmed hash.
        /// </summary>
        private bool VerifyFileHash(string pTargetFullPath, IFileNode pSourceNode)
        {
            if (string.IsNullOrWhiteSpace(pSourceNode.Hash))
                return true;
            return HashCalculator.CalculateHashForFile(pTargetFullPath).Trim() == pSourceNode.Hash.Trim();
        }
    }
    /// <summary>
    /// Abstract base for local replicas. Subclasses set LocationId, PathFilter, Archive,
    /// TempDirectoryPath and DbInfo, call StartReadingQueue, and feed change batches through
    /// AddPathsToQueue.
    /// </summary>
    public abstract class LocalReplica : Replica, ILocalReplica
    {
        protected CancellationToken _objQueueCancelationToken;
        protected IFileSystemActions _ClientFileSystemActions;
        /// <summary>
        /// Used only as a lock object in IndexFullArchive. Because it is static, full indexes of
        /// all replicas in the process run one at a time.
        /// </summary>
        private static Mutex _mtxDetectChanges = new();
        /// <summary>
        /// Shared by every LocalReplica instance; StartReadingQueue uses it to allow at most two
        /// batches to be indexed at once across all replicas.
        /// </summary>
        protected static int _intQueueCounter = 0;
        public Guid LocationId { get; protected set; }
        public PathFilter PathFilter { get; protected set; }
        public abstract void LogSyncInfo(string info);
        public abstract void LogError(string info, Exception ex);
        public DirectoryNode Root { get; private set; }
        public IArchive Archive { get; protected set; }
        public string TempDirectoryPath { get; protected set; }
        public IDbInfo DbInfo { get; protected set; }
        public event EventHandler IndexingCompleted;
        public event EventHandler IndexingStarted;
        protected void InvokeIndexStarted(object sender, EventArgs e)
        {
            IndexingStarted?.Invoke(sender, e);
        }
        protected void InvokeIndexCompleted(object sender, EventArgs e)
        {
            IndexingCompleted?.Invoke(sender, e);
        }
        /// <summary>
        /// Each entry is one batch of events as passed to AddPathsToQueue; the reader merges all
        /// batches waiting at the time it wakes.
        /// </summary>
        protected BlockingCollection<List<IReplicaEvent>> _queue = new BlockingCollection<List<IReplicaEvent>>();
        protected CancellationTokenSource _objQueueCancelationSource = new CancellationTokenSource();
        protected LocalReplica(DirectoryNode pRoot)
        {
            Root = pRoot;
        }
        /// <summary>
        /// The batch is replaced by the filter's result, and a batch that filters down to nothing
        /// is never queued.
        /// </summary>
        public void AddPathsToQueue(List<IReplicaEvent> pChangedPaths)
        {
            if (PathFilter != null)
            {
                pChangedPaths = PathFilter.Filter(pChangedPaths);
            }
            if (pChangedPaths.Count > 0)
            {
                _queue.Add(pChangedPaths);
            }
        }
        /// <summary>
        /// When idle, meaning the queue is empty and the archive is not updating, it stops the
        /// queue reader, closes the archive without cancelling and raises IndexingCompleted. When
        /// busy and pCancelIndexing is true, only the archive is closed with cancellation; the
        /// reader keeps running and no event is raised. When busy and false, nothing happens.
        /// </summary>
        public void Close(bool pCancelIndexing)
        {
            LogSyncInfo(string.Format("Closing local replica: {0}", WorkspaceName));
            if (_queue.Count == 0 && !Archive.IsUpdating)
            {
                _objQueueCancelationSource.Cancel();
                (Archive as IArchiveClosable)?.Close(false);
                InvokeIndexCompleted(this, new IndexCompletedEventArgs(false));
            }
            else if (pCancelIndexing)
            {
                if (_queue.Count > 0 || Archive.IsUpdating)
                {
                    (Archive as IArchiveClosable)?.Close(pCancelIndexing);
                }
            }
        }
        /// <summary>
        /// Starts one long-running loop per call on a thread-pool task; it runs until
        /// _objQueueCancelationSource is cancelled, which Close does.
        /// </summary>
        protected void StartReadingQueue()
        {
            _objQueueCancelationToken = _objQueueCancelationSource.Token;
            Task.Run(() => 
            {
                LogSyncInfo($"Started queue for workspace: {WorkspaceName}");
                Thread.CurrentThread.Name = $"Index QueueThread {WorkspaceName}";
                Thread.CurrentThread.IsBackground = false;
                Thread.CurrentThread.Priority = ThreadPriority.Lowest;
                while (!_objQueueCancelationSource.IsCancellationRequested)
                {
                    bool counted = false;
                    try
                    {
                        // Blocks until a batch arrives; cancellation throws
                        // OperationCanceledException, which is swallowed so the while condition
                        // ends the loop.
                        List<IReplicaEvent> items = _queue.Take(_objQueueCancelationToken);
                        // Takes a slot in the shared counter. If the increment passes 2, two
                        // batches are already indexing, so it gives the slot back and retries
                        // every second. For example 2 becomes 3, drops back to 2, then sleeps.
                        while(Interlocked.Increment(ref _intQueueCounter) > 2)
                        {
                            Interlocked.Decrement(ref _intQueueCounter);
                            Thread.Sleep(1000);
                        }
                        // Marks that a slot is held so the finally block releases it only when it
                        // was taken.
                        counted = true;
                        // Drains batches that arrived meanwhile, including during the wait for a
                        // slot, so they are optimized and indexed in one call.
                        while (_queue.Count > 0)
                        {
                            items.AddRange(_queue.Take());
                        }
                        items = PathOptimizer.optimizePaths(items);
                        // If path optimization leaves nothing, the archive is not started for this
                        // round.
                        if (items.Count > 0)
                        {
                            Archive.StartIndex(items);
                        }
                    }
                    catch (OperationCanceledException) {}
                    catch (Exception ex)
                    {
                        LogError(ex.Message, ex);
                    }
                    finally
                    {
                        // Releases the slot for this or another replica's reader.
                        if (counted)
                            Interlocked.Decrement(ref _intQueueCounter);
                    }
                }
            });
        }
        public override void ClearEvents()
        {
            Archive.ClearEvents();
        }
        /// <summary>
        /// Holds the static lock for the whole StartFullIndex call, so concurrent callers on any
        /// replica wait.
        /// </summary>
        public override void IndexFullArchive()
        {
            lock (_mtxDetectChanges)
            {
                Archive.StartFullIndex();
            }
        }
        /// <summary>
        /// The default grants every access; subclasses override it to restrict paths.
        /// </summary>
        public virtual bool HasAccess(string pRelativePath, RequiredAccess pAccessType)
        {
            return true;
        }
        public abstract List<string> GetAccounts();
    }
}
