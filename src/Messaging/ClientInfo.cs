/*
 * Unchangeable record of a location's ID, version, location type and name, set once by the
 * constructor without checks, since every setter is private.
 */
using System;
using SyncLib.Messaging.Enum;

namespace SyncLib.Messaging
{
    public class ClientInfo
    {
        public ClientInfo(string pLocationID, Version pVersion, LocationType pType, string pLocationName)
        {
            ID = pLocationID;
            Version = pVersion;
            Type = pType;
            Name = pLocationName;
        }

        public string ID { get; private set; }

        public Version Version { get; private set; }

        public LocationType Type { get; private set; }

        public string Name { get; private set; }
    }
}
