/*
 * Stores two sync timestamps, the last sync and the last full sync, as named text settings in the
 * archive database. It also holds two nullable in-memory timestamps with no link to those
 * settings. Each property access resolves a fresh unit of work from the container, using the named
 * registration "base" with DbInfo passed as databaseInfo, and disposes it when done. Getters
 * return DateTime.MinValue when the setting is missing and rethrow after logging when its text
 * does not parse; setters insert or update the setting and then call Complete.
 */
using log4net;
using System;
using SyncLib.Database;
using DB.Context;
using SyncLib.Ioc;
using Unity;
using Unity.Resolution;

namespace SyncLib.Syncing
{
    public class SyncTimerComponent : ISyncTimerComponent
    {
        private DateTime _SyncFromDtime = new DateTime();
        private DateTime _FullSyncTimer = new DateTime();

        private ILog SyncLog { get; set; }
        private IDbInfo DbInfo { get; set; }

        public SyncTimerComponent(ILog syncLog, IDbInfo dbInfo)
        {
            SyncLog = syncLog;
            DbInfo = dbInfo;
        }

        public DateTime LastSyncDstampFromDatabase
        {
            get
            {
                var container = SynclibContainer.Get();
                // The parameter override supplies this component's DbInfo, so the unit of work
                // targets that database.
                using (var uow = container.Resolve<IArchiveUnitOfWork>("base", new ParameterOverrides { { "databaseInfo", DbInfo } }))
                {
                    Setting classSetting = uow.Settings.GetByName("LastSyncDstamp");
                    if (classSetting != null)
                    {
                        try
                        {
                            // Parse uses the current culture, matching the culture-dependent
                            // value.ToString() in the setter; text written under another culture
                            // may fail here.
                            return DateTime.Parse(classSetting.Value);
                        }
                        catch (Exception ex)
                        {
                            SyncLog?.Error("Failed to parese LastSyncDstamp to DateTime", ex);
                            throw;
                        }                        
                    }
                    // MinValue is returned when no setting row exists, such as before the first
                    // write.
                    return DateTime.MinValue;
                }
            }

            set
            {
                var container = SynclibContainer.Get();
                using (var uow = container.Resolve<IArchiveUnitOfWork>("base", new ParameterOverrides { { "databaseInfo", DbInfo } }))
                {
                    Setting classSetting = uow.Settings.GetByName("LastSyncDstamp");
                    if (classSetting == null)
                    {
                        // Default ToString keeps only whole seconds, so a value read back loses
                        // its fractional part.
                        classSetting = new Setting("LastSyncDstamp", value.ToString());
                        uow.Settings.Add(classSetting);
                    }
                    else
                    {                        
                        classSetting.Value = value.ToString();
                        uow.Settings.Update(classSetting);
                    }
                    // Complete is called after either branch, so a new row and an update are saved
                    // the same way.
                    uow.Complete();
                }
            }
        }

        public DateTime LastFullSyncDstampFromDatabase
        {
            get
            {
                var container = SynclibContainer.Get();
                using (var uow = container.Resolve<IArchiveUnitOfWork>("base", new ParameterOverrides { { "databaseInfo", DbInfo } }))
                {
                    Setting classSetting = uow.Settings.GetByName("LastFullSyncDstamp");
                    if (classSetting != null)
                    {
                        try
                        {
                            return DateTime.Parse(classSetting.Value);
                        }
                        catch (Exception ex)
                        {
                            SyncLog?.Error("Failed to parese LastFullSyncDstamp to DateTime", ex);
                            throw;
                        }
                    }
                    return DateTime.MinValue;
                }
            }

            set
            {
                var container = SynclibContainer.Get();
                using (var uow = container.Resolve<IArchiveUnitOfWork>("base", new ParameterOverrides { { "databaseInfo", DbInfo } }))
                {
                    Setting classSetting = uow.Settings.GetByName("LastFullSyncDstamp");
                    if (classSetting == null)
                    {
                        classSetting = new Setting("LastFullSyncDstamp", value.ToString());
                        uow.Settings.Add(classSetting);
                    }
                    else
                    {
                        classSetting.Value = value.ToString();
                        uow.Settings.Update(classSetting);
                    }
                    uow.Complete();
                }
            }
        }

        /// <summary>
        /// In-memory only: this class neither reads these values from nor writes them to the stored
        /// settings.
        /// </summary>
        public DateTime? SyncDstamp { get; set; }
        public DateTime? FullsyncDstamp { get; set; }
    }
}
