/*
 * Reads the server's JSON settings with Newtonsoft.Json. It makes the certificate, data and
 * workspace paths absolute against the settings file's folder; ports, password, accounts and ACLs
 * are kept as written. For example, with /srv/sync/server.json and a DataPath of "data", DataPath
 * becomes /srv/sync/data, while an absolute path stays unchanged.
 */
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

        /// <summary>Account name to token: what the sign-in stand-in accepts</summary>
        public Dictionary<string, string> Accounts { get; set; } = new Dictionary<string, string>();

        /// <summary>Workspace name to its folder</summary>
        public Dictionary<string, string> Workspaces { get; set; } = new Dictionary<string, string>();

        public List<AclSetting> Acls { get; set; } = new List<AclSetting>();

        public class AclSetting
        {
            public string AccountName { get; set; }
            public string WorkspaceName { get; set; }
            public string AccessType { get; set; }
            /// <summary>
            /// The default is used only when the key is absent; an explicit null remains null.
            /// </summary>
            public string Path { get; set; } = "";
        }

        public static ServerSettings Load(string pPath)
        {
            var settings = JsonConvert.DeserializeObject<ServerSettings>(File.ReadAllText(pPath));
            string folder = Path.GetDirectoryName(Path.GetFullPath(pPath));
            settings.CertificatePath = Path.GetFullPath(settings.CertificatePath, folder);
            settings.DataPath = Path.GetFullPath(settings.DataPath, folder);
            // The loop runs over a copy of the keys, so the dictionary is written to without
            // enumerating it at the same time.
            foreach (var name in new List<string>(settings.Workspaces.Keys))
                settings.Workspaces[name] = Path.GetFullPath(settings.Workspaces[name], folder);
            return settings;
        }
    }
}
