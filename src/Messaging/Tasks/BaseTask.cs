using SyncLib.Messaging;
using System;


namespace SyncLib.Messaging.Tasks
{
    public abstract class BaseTask
    {
        public abstract void Start();
        public event EventHandler complete;
        public Guid ID { get; set; }
        protected SyncClient Client { get; set; }

        public BaseTask(SyncClient pClient)
        {
            // Each task gets its own random ID.
            ID = Guid.NewGuid();
            Client = pClient;
        }

        /// <summary>
        /// Start runs synchronously, and complete fires only if Start returns without throwing.
        /// </summary>
        public void Run()
        {
            Start();
            complete?.Invoke(this, new EventArgs());
        }
    }
}
