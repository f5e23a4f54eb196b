namespace SyncLib.Messaging.Messages.Notification
{
    /// <summary>
    /// A notification with no payload; the two header bytes alone identify it.
    /// </summary>
    public class LogStatus : NotificationMessage
    {
      
        public LogStatus()
        {
        }
    }
}
