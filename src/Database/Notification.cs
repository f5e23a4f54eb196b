using System;
using DB.Entity;

namespace SyncLib.Database
{
    /// <summary>
    /// Holds information on all the currenlty loged notifications of a folder or file
    /// Represents a row in the notification database table
    /// </summary>
    public class Notification : Entity
    {
        //This is the accountName of the user that is being notified
        public string Name { get; set; }

        //This indicates wether this is the reader, writer, discussion or issue notification
        public string NotificationType { get; set; }

        //Relative path of the file or folder this notification is for
        public string Path { get; set; }

        //Whether this notification is active or not
        public bool Active { get; set; }

        //True if this notifies a folder, else False
        public bool IsFolder { get; set; }

        //Name of the account the notification is about
        public string AccountName { get; set; }

        //Name of the workspace the notification is about
        public string WorkspaceName { get; set; }

        //True if this notification has already been queued by the server
        public bool Queued { get; set; }

        //When the notification has been created
        public DateTime CreationDstamp { get; set; }
    }
}
