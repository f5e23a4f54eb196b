/*
 * A setting store addressed by name; SetByName takes any object as the value and returns the
 * Setting.
 */
using DB.Repository;

namespace SyncLib.Database
{
	public interface ISettingRepository : IRepository<Setting>
	{
		Setting GetByName(string name);

		Setting SetByName(string name, object value);
	}
}
