// Stand-in for the NomadeskLibrsync rsync library (not served by any registry): signatures of fixed-size
// blocks (weak rolling checksum and MD5), deltas of block copies and literal bytes, and the patch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using NomadeskLibrsync.NomadeskFile;

namespace NomadeskLibrsync
{
    public static class NomadeskLibrsync
    {
        public const int BlockSize = 2048;

        private const byte COPY = 0;
        private const byte LITERAL = 1;

        public static NmdFileSignature ComputeSignature(Stream pStream)
        {
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            writer.Write(BlockSize);
            var block = new byte[BlockSize];
            int read;
            while ((read = ReadFull(pStream, block)) > 0)
            {
                writer.Write(WeakChecksum(block, 0, read));
                writer.Write(MD5.HashData(new ReadOnlySpan<byte>(block, 0, read)));
            }
            return new NmdFileSignature(output.ToArray());
        }

        /// <summary>
        /// The delta that turns the content the signature was made of into the content of pStream.
        /// An empty delta means both contents are the same.
        /// </summary>
        public static NmdFileDelta ComputeDelta(NmdFileSignature pSignature, Stream pStream)
        {
            var reader = new BinaryReader(new MemoryStream(pSignature.Signature));
            int blockSize = reader.ReadInt32();
            var strong = new List<byte[]>();
            var weak = new Dictionary<uint, List<int>>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                uint checksum = reader.ReadUInt32();
                if (!weak.TryGetValue(checksum, out var list))
                    weak[checksum] = list = new List<int>();
                list.Add(strong.Count);
                strong.Add(reader.ReadBytes(16));
            }

            var data = new MemoryStream();
            pStream.CopyTo(data);
            byte[] content = data.ToArray();

            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            writer.Write((long)content.Length);
            var literal = new MemoryStream();
            bool identical = true;
            int expectedBlock = 0;
            int pos = 0;
            int length = Math.Min(blockSize, content.Length);
            uint a = 0, b = 0;
            if (length > 0)
                Checksum(content, 0, length, out a, out b);
            while (pos < content.Length)
            {
                int match = -1;
                if (weak.TryGetValue(a | (b << 16), out var candidates))
                {
                    byte[] hash = MD5.HashData(new ReadOnlySpan<byte>(content, pos, length));
                    int found = candidates.FindIndex(i => strong[i].AsSpan().SequenceEqual(hash));
                    match = found >= 0 ? candidates[found] : -1;
                }
                if (match >= 0)
                {
                    FlushLiteral(writer, literal);
                    writer.Write(COPY);
                    writer.Write(match);
                    identical &= match == expectedBlock;
                    expectedBlock++;
                    pos += length;
                    length = Math.Min(blockSize, content.Length - pos);
                    if (length > 0)
                        Checksum(content, pos, length, out a, out b);
                }
                else
                {
                    identical = false;
                    literal.WriteByte(content[pos]);
                    // roll the window one byte on
                    a -= content[pos];
                    b -= (uint)(length * content[pos]);
                    pos++;
                    if (pos + length <= content.Length)
                    {
                        a += content[pos + length - 1];
                        b += a;
                    }
                    else
                    {
                        length--;
                        if (length > 0)
                            Checksum(content, pos, length, out a, out b);
                    }
                    a &= 0xFFFF;
                    b &= 0xFFFF;
                }
            }
            FlushLiteral(writer, literal);
            if (identical && expectedBlock == strong.Count)
                return new NmdFileDelta();
            return new NmdFileDelta(output.ToArray());
        }

        /// <summary>
        /// The content of the file at pFullPath with the delta applied.
        /// </summary>
        public static Stream GetChangesFromPath(string pFullPath, NmdFileDelta pDelta)
        {
            byte[] basis = File.ReadAllBytes(pFullPath);
            if (pDelta.Size == 0)
                return new MemoryStream(basis);
            var reader = new BinaryReader(new MemoryStream(pDelta.Delta));
            long total = reader.ReadInt64();
            var output = new MemoryStream((int)total);
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                if (reader.ReadByte() == COPY)
                {
                    long start = (long)reader.ReadInt32() * BlockSize;
                    output.Write(basis, (int)start, (int)Math.Min(BlockSize, basis.Length - start));
                }
                else
                {
                    output.Write(reader.ReadBytes(reader.ReadInt32()));
                }
            }
            if (output.Length != total)
                throw new InvalidDataException("The delta does not match the file " + pFullPath);
            output.Position = 0;
            return output;
        }

        private static void FlushLiteral(BinaryWriter pWriter, MemoryStream pLiteral)
        {
            if (pLiteral.Length == 0)
                return;
            pWriter.Write(LITERAL);
            pWriter.Write((int)pLiteral.Length);
            pWriter.Write(pLiteral.ToArray());
            pLiteral.SetLength(0);
        }

        private static uint WeakChecksum(byte[] pData, int pOffset, int pLength)
        {
            Checksum(pData, pOffset, pLength, out uint a, out uint b);
            return a | (b << 16);
        }

        private static void Checksum(byte[] pData, int pOffset, int pLength, out uint a, out uint b)
        {
            a = 0;
            b = 0;
            for (int i = 0; i < pLength; i++)
            {
                a += pData[pOffset + i];
                b += (uint)(pLength - i) * pData[pOffset + i];
            }
            a &= 0xFFFF;
            b &= 0xFFFF;
        }

        private static int ReadFull(Stream pStream, byte[] pBuffer)
        {
            int total = 0;
            int read;
            while (total < pBuffer.Length && (read = pStream.Read(pBuffer, total, pBuffer.Length - total)) > 0)
                total += read;
            return total;
        }
    }
}
