using System.Runtime.Serialization;

namespace SyncLib.Messaging.Messages.Notification
{
    /// <summary>
    /// A notification carrying free text; the class name must be a MessageName value.
    /// </summary>
    public class Info : NotificationMessage
    {
        [DataMember]
        public string Message { get; set; }

        public Info(string pMessage)
        {
            Message = pMessage;
        }
    }
}
