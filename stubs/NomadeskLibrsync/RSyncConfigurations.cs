// Stand-in for the NomadeskLibrsync rsync library (not served by any registry): when rsync is worth it
// and when a signature or delta is sent in parts, per configuration key.
using System.Collections.Generic;
using NomadeskLibrsync.NomadeskFile;

namespace NomadeskLibrsync
{
    public enum RSyncConfigurationKeys
    {
        Read,
        SYNC,
        SimpleRSyncEnabled
    }

    public interface IRSyncConfiguration
    {
        int TransitionChunkSize { get; }

        bool RequiresRsync(string pPath, long pSize);

        bool RequiresRsync(long pSize, NmdFileDelta pDelta);

        bool NeedsChunking(NmdFileDelta pDelta);

        bool NeedsChunking(NmdFileSignature pSignature);
    }

    public class RSyncConfiguration : IRSyncConfiguration
    {
        /// <summary>Files smaller than this are copied whole.</summary>
        public long MinimumFileSize { get; set; } = 64 * 1024;

        public int TransitionChunkSize { get; set; } = 1024 * 1024;

        public bool RequiresRsync(string pPath, long pSize)
        {
            return pSize >= MinimumFileSize;
        }

        public bool RequiresRsync(long pSize, NmdFileDelta pDelta)
        {
            return pDelta.Size < pSize;
        }

        public bool NeedsChunking(NmdFileDelta pDelta)
        {
            return pDelta.Size > TransitionChunkSize;
        }

        public bool NeedsChunking(NmdFileSignature pSignature)
        {
            return pSignature.Size > TransitionChunkSize;
        }
    }

    public class RSyncConfigurations
    {
        public static RSyncConfigurations Instance { get; } = new RSyncConfigurations();

        private readonly Dictionary<RSyncConfigurationKeys, RSyncConfiguration> _Configurations = new Dictionary<RSyncConfigurationKeys, RSyncConfiguration>();

        public RSyncConfiguration GetConfig(RSyncConfigurationKeys pKey)
        {
            lock (_Configurations)
            {
                if (!_Configurations.TryGetValue(pKey, out var configuration))
                    _Configurations[pKey] = configuration = new RSyncConfiguration();
                return configuration;
            }
        }
    }
}
