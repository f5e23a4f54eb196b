// Stand-in for the NomadeskLibrsync rsync library (not served by any registry): the byte forms of a
// signature and a delta, rebuilt part by part with Append, and the per-path caches of both.
using System.Collections.Generic;
using System.IO;

namespace NomadeskLibrsync.NomadeskFile
{
    public abstract class NmdFileData
    {
        private MemoryStream _Data = new MemoryStream();

        protected NmdFileData()
        {
        }

        protected NmdFileData(byte[] pData)
        {
            Append(pData);
        }

        protected byte[] Bytes { get { return _Data.ToArray(); } }

        public long Size { get { return _Data.Length; } }

        public void Append(byte[] pPart)
        {
            if (pPart != null)
                _Data.Write(pPart, 0, pPart.Length);
        }
    }

    public class NmdFileSignature : NmdFileData
    {
        public NmdFileSignature()
        {
        }

        public NmdFileSignature(byte[] pSignature) : base(pSignature)
        {
        }

        public byte[] Signature { get { return Bytes; } }
    }

    public class NmdFileDelta : NmdFileData
    {
        public NmdFileDelta()
        {
        }

        public NmdFileDelta(byte[] pDelta) : base(pDelta)
        {
        }

        public byte[] Delta { get { return Bytes; } }
    }
}

namespace NomadeskLibrsync
{
    using global::NomadeskLibrsync.NomadeskFile;

    public abstract class NmdFileCache<T> where T : class
    {
        private readonly Dictionary<string, T> _Items = new Dictionary<string, T>();

        public void AddToCache(string pRelativePath, T pItem)
        {
            lock (_Items)
                _Items[pRelativePath] = pItem;
        }

        public T GetFromCache(string pRelativePath)
        {
            lock (_Items)
                return _Items.TryGetValue(pRelativePath, out T item) ? item : null;
        }

        public void RemoveFromCache(string pRelativePath)
        {
            lock (_Items)
                _Items.Remove(pRelativePath);
        }
    }

    public class NmdFileDeltaCache : NmdFileCache<NmdFileDelta>
    {
        public static NmdFileDeltaCache Instance { get; } = new NmdFileDeltaCache();
    }

    public class NmdFileSignatureCache : NmdFileCache<NmdFileSignature>
    {
        public static NmdFileSignatureCache Instance { get; } = new NmdFileSignatureCache();
    }
}
