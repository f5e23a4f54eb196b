using DB.Entity;

namespace SyncLib.Database
{
    /// <summary>
    /// Represents a row in the setting database table, which can tell
    /// who what setting a user has set for a setting name
    /// </summary>
    public class Setting : Entity
    {
        /// <summary>
        /// The parameterless constructor leaves Name and Value null; the other stores both as
        /// given.
        /// </summary>
        public Setting() { }
        public Setting(string name, string value) : base()
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
    }
}
