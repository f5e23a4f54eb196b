using DB.Entity;

namespace SyncLib.Database
{
    /// <summary>
    /// Represents a row in the background task database table
    /// </summary>
    public class BackgroundTask : Entity
    {
        /// <summary>
        /// Task, Params, Status and Node are free-form strings; no format is checked here.
        /// </summary>
        public string Task { get; set; }

        public string Params { get; set; }

        public string Status { get; set; }

        public string Node { get; set; }

        public int Priority { get; set; }
    }
}
