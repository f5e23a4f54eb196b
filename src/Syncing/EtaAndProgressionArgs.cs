/*
 * Event data that pairs a progress value stored as a byte, from 0 to 255, with an estimated
 * remaining time.
 */
using System;

namespace SyncLib.Syncing
{
    public class EtaAndProgressionArgs : EventArgs
    {
        public byte Progression { get; private set; }
        public TimeSpan Eta { get; private set; }

        public EtaAndProgressionArgs(byte progression, TimeSpan eta)
        {
            Progression = progression;
            Eta = eta;
        }
    }
}
