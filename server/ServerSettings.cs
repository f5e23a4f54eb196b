using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SyncLib.Server
{
    /// <summary>
    /// The server's settings file. Relative paths are read from the folder of the file.
    /// </summary>
    public class ServerSettings
    {
        public int SyncPort { get; set; }
        public int NotificationPort { get; set; }
        public string CertificatePath { get; set; }
        public string CertificatePassword { get; set; }
        public string DataPath { get; set; }

        public static ServerSettings Load(string pPath)
        {
            var settings = JsonConvert.DeserializeObject<ServerSettings>(File.ReadAllText(pPath));
            string folder = Path.GetDirectoryName(Path.GetFullPath(pPath));
            settings.CertificatePath = Path.GetFullPath(settings.CertificatePath, folder);
            settings.DataPath = Path.GetFullPath(settings.DataPath, folder);
            return settings;
        }
    }
}
