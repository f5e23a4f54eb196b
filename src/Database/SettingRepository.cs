using System.Linq;
using DB.Repository;
using SyncLib.Database;

namespace SyncLib.Database {
    /// <summary>
    /// Represents the repository to get and set Setting objects in the database
    /// </summary>
    public class SettingRepository : Repository<Setting>, ISettingRepository
    {
        protected ArchiveContext _eventContext { get { return _context as ArchiveContext; } }

        public SettingRepository(ArchiveContext context) : base(context) { }

        /// <summary>
        ///   getByName method of the Repository class that returns the value of a setting
        /// </summary>
        /// <param name="name">Name of the setting for which you want the value</param>
        /// <returns>The value of the setting, or null if the setting could not be found</returns>
        public Setting GetByName(string name)
        {
            // Returns the first row with this exact name, or null; further rows with the same name
            // are ignored.
            return Find(s => s.Name == name).FirstOrDefault();
        }
        /// <summary>
        /// Inserts or updates. The value is stored as value.ToString(), so 5 becomes "5" and true
        /// becomes "True"; a null value throws.
        /// </summary>
        public Setting SetByName(string name, object value)
        {
            var foundSetting = GetByName(name);
            if (foundSetting != null)
            {
                foundSetting.Value = value.ToString();
                base.Update(foundSetting);
            }
            else
            {
                foundSetting = new Setting(name, value.ToString());
                base.Add(foundSetting);
            }
            return foundSetting;
        }
    }
}
