using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SyncLib.Database;
using SyncLib.Messaging.Enum;
using SyncLib.Replica;
using SyncLib.Utilities;
using Xunit;

namespace SyncLib.Tests
{
    public class FileTransferTests
    {
        /// <summary>
        /// A scanner that reports every file as infected. Quarantine is left null.
        /// </summary>
        private class VirusFound : IVirusScanningTask
        {
            public IQuarantineTask Quarantine { get; }
            public VirusScanResult Scan(string pPath, string pRelativePath) => VirusScanResult.VirusDetected;
            public Task<VirusScanResult> ScanAsync(string pPath, string pRelativePath) => Task.FromResult(VirusScanResult.VirusDetected);
        }

        /// <summary>
        /// Seeded, so the content is the same on every run.
        /// </summary>
        private static byte[] RandomBytes(int pLength, int pSeed)
        {
            var bytes = new byte[pLength];
            new Random(pSeed).NextBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// Re-indexes the whole replica first, so the node describes the file as it is now.
        /// </summary>
        private static IFileNode Indexed(TestReplica pTest, string pRelativePath)
        {
            pTest.Replica.IndexFullArchive();
            return pTest.Replica.GetFileNode(pRelativePath);
        }

        [Fact]
        public void AFileLargerThanOneChunkArrivesWhole()
        {
            using var source = new TestReplica();
            using var target = new TestReplica();
            // Arriving in two chunks means one chunk holds at least 5,250,000 and fewer than
            // 10,500,000 bytes.
            byte[] content = RandomBytes(10_500_000, 1);
            File.WriteAllBytes(source.Full("big.bin"), content);
            // A fixed write time, so the check below shows it is carried over to the target.
            File.SetLastWriteTimeUtc(source.Full("big.bin"), new DateTime(2025, 5, 6, 7, 8, 9, DateTimeKind.Utc));
            var node = Indexed(source, "big.bin");

            int chunks = 0;
            target.Replica.AddFile(node, source.Replica, () => chunks++);

            Assert.Equal(2, chunks);
            Assert.Equal(content, File.ReadAllBytes(target.Full("big.bin")));
            Assert.Equal(new DateTime(2025, 5, 6, 7, 8, 9, DateTimeKind.Utc), File.GetLastWriteTimeUtc(target.Full("big.bin")));
            var archived = target.Replica.GetFileNode("big.bin");
            Assert.Equal(content.Length, archived.Size);
            Assert.Equal(HashCalculator.CalculateHashForFile(source.Full("big.bin")), archived.Hash);
            // A finished transfer leaves no .sync part file behind.
            Assert.Empty(Directory.GetFiles(target.Full(".synclib"), "*.sync"));

            // a sync cancelled after the first chunk leaves no file behind, though the node carries no hash
            using var cancelled = new TestReplica();
            cancelled.Replica.SyncCancellationToken = new CancellationToken(true);
            node.Hash = "";
            Assert.Throws<OperationCanceledException>(() => cancelled.Replica.AddFile(node, source.Replica));
            Assert.False(File.Exists(cancelled.Full("big.bin")));
        }

        [Fact]
        public void AnUpdateKeepsNothingOfAnEarlierAttempt()
        {
            using var source = new TestReplica();
            using var target = new TestReplica();
            source.Write("a.txt", "first");
            target.Replica.AddFile(Indexed(source, "a.txt"), source.Replica);
            // Plants a 100-byte part file under the name derived from the target path, as if an
            // earlier attempt broke off. The update must not build on it.
            File.WriteAllText(Path.Combine(target.Root, ".synclib", MD5.Generate(target.Full("a.txt")) + ".sync"), new string('x', 100));

            source.Write("a.txt", "second");
            var node = Indexed(source, "a.txt");
            node.Hash = "";
            target.Replica.UpdateFile(node, source.Replica);
            Assert.Equal("second", File.ReadAllText(target.Full("a.txt")));
        }

        [Fact]
        public void RsyncRebuildsAChangedFileFromASmallerDelta()
        {
            using var source = new TestReplica();
            using var target = new TestReplica();
            byte[] content = RandomBytes(300_000, 2);
            File.WriteAllBytes(source.Full("doc.bin"), content);
            target.Replica.AddFile(Indexed(source, "doc.bin"), source.Replica);

            // change some bytes in the middle, cut a piece and append some
            byte[] changed = new byte[content.Length - 5000 + 3000];
            Array.Copy(content, changed, 100_000);
            Array.Copy(RandomBytes(1000, 3), 0, changed, 100_000, 1000);
            Array.Copy(content, 106_000, changed, 101_000, content.Length - 106_000);
            Array.Copy(RandomBytes(2000, 4), 0, changed, changed.Length - 2000, 2000);
            File.WriteAllBytes(source.Full("doc.bin"), changed);
            var node = Indexed(source, "doc.bin");
            // The node carries the real hash of the changed file.
            node.Hash = HashCalculator.CalculateHashForFile(source.Full("doc.bin"));

            var signature = target.Replica.GetFileSignature("doc.bin");
            var delta = source.Replica.GetFileDelta("doc.bin", signature);
            // The delta must hold something but at most 29,800 bytes, a tenth of 298,000.
            Assert.InRange(delta.Size, 1, changed.Length / 10);
            target.Replica.UpdateFileRsync(node, source.Replica, delta);

            Assert.Equal(changed, File.ReadAllBytes(target.Full("doc.bin")));
            Assert.Equal(changed.Length, target.Replica.GetFileNode("doc.bin").Size);
            // the same content gives an empty delta
            Assert.Equal(0, source.Replica.GetFileDelta("doc.bin", target.Replica.GetFileSignature("doc.bin")).Size);
        }

        [Fact]
        public void AFileWithTheSameHashIsCopiedWithinTheReplica()
        {
            using var source = new TestReplica();
            using var target = new TestReplica();
            source.Write("one.txt", "same content");
            target.Replica.AddFile(Indexed(source, "one.txt"), source.Replica);

            source.Write(Path.Combine("dir", "two.txt"), "same content");
            // Same content as one.txt, which the target already has.
            var node = Indexed(source, Path.Combine("dir", "two.txt"));
            node.Hash = HashCalculator.CalculateHashForFile(source.Full(Path.Combine("dir", "two.txt")));
            // The directory is created on the target first, so the file has somewhere to go.
            target.Replica.AddDirectory(source.Replica.GetDirectoryNode("dir"));
            // With the source copy deleted, the content can only come from the target's own
            // one.txt, found by its hash.
            File.Delete(source.Full(Path.Combine("dir", "two.txt")));

            target.Replica.AddFile(node, source.Replica);
            Assert.Equal("same content", File.ReadAllText(target.Full(Path.Combine("dir", "two.txt"))));
        }

        [Fact]
        public void TransfersAreRefusedOnWrongContentOrVirus()
        {
            using var source = new TestReplica();
            using var target = new TestReplica();
            source.Write("a.txt", "content");
            var node = Indexed(source, "a.txt");

            // A hash that does not match the content makes the target refuse the file.
            node.Hash = "0123456789abcdef0123456789abcdef";
            var wrong = Assert.Throws<SyncException>(() => target.Replica.AddFile(node, source.Replica));
            Assert.Equal(ResponseCode.FileContentDifferent, wrong.Code);

            // Reset from the wrong hash, so only the virus scanner can refuse the file.
            node.Hash = "";
            var virus = Assert.Throws<VirusException>(() => target.Replica.Archive.AddFile(node, source.Replica, new VirusFound()));
            Assert.Equal(VirusScanResult.VirusDetected, virus.Result);
            // An infected file leaves neither the file nor an archive node.
            Assert.False(File.Exists(target.Full("a.txt")));
            Assert.Null(target.Replica.GetNode("a.txt"));
        }

        [Fact]
        public void DirectoriesPropertiesAndDeletes()
        {
            using var source = new TestReplica();
            using var target = new TestReplica();
            source.Write(Path.Combine("dir", "f.txt"), "f");
            File.SetLastWriteTimeUtc(source.Full(Path.Combine("dir", "f.txt")), new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            source.Replica.IndexFullArchive();
            target.Replica.AddDirectory(source.Replica.GetDirectoryNode("dir"));
            target.Replica.AddFile(source.Replica.GetFileNode(Path.Combine("dir", "f.txt")), source.Replica);

            // properties
            File.SetLastWriteTimeUtc(source.Full(Path.Combine("dir", "f.txt")), new DateTime(2024, 2, 2, 0, 0, 0, DateTimeKind.Utc));
            // The ReadOnly attribute travels with the properties and shows on the archived node
            // too.
            File.SetAttributes(source.Full(Path.Combine("dir", "f.txt")), FileAttributes.ReadOnly);
            target.Replica.UpdateNode(Indexed(source, Path.Combine("dir", "f.txt")));
            Assert.Equal(new DateTime(2024, 2, 2, 0, 0, 0, DateTimeKind.Utc), File.GetLastWriteTimeUtc(target.Full(Path.Combine("dir", "f.txt"))));
            Assert.True(File.GetAttributes(target.Full(Path.Combine("dir", "f.txt"))).HasFlag(FileAttributes.ReadOnly));
            Assert.True(target.Replica.GetNode(Path.Combine("dir", "f.txt")).ReadOnly);

            // a directory that is not empty is not deleted
            var refused = Assert.Throws<SyncException>(() => target.Replica.Delete("dir", NodeType.Directory));
            Assert.Equal(ResponseCode.DirectoryNotEmpty, refused.Code);
            Assert.NotNull(target.Replica.GetNode("dir"));

            // The file goes first, so the directory is empty when it is deleted.
            target.Replica.Delete(Path.Combine("dir", "f.txt"), NodeType.File);
            target.Replica.Delete("dir", NodeType.Directory);
            Assert.False(Directory.Exists(target.Full("dir")));
            // After both deletes the archive holds nothing.
            Assert.Empty(target.ArchiveTree());
        }
    }
}
