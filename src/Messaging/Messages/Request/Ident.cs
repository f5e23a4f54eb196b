/*
 * Identification request that copies the ID, version, type and name from a ClientInfo into the
 * location fields.
 */
using System;
using SyncLib.Messaging.Enum;

namespace SyncLib.Messaging.Messages.Request
{
    public class Ident : RequestMessage
    {
        public Ident(ClientInfo pClientInfo)
        {
            // With a null ClientInfo, all four fields keep their default values and nothing is
            // thrown.
            if (pClientInfo != null)
            {
                LocationID = pClientInfo.ID;
                LocationVersion = pClientInfo.Version;
                LocationType = pClientInfo.Type;
                LocationName = pClientInfo.Name;
            }
        }

        public string LocationID { get; set; }
        public Version LocationVersion { get; set; }
        public LocationType LocationType { get; set; }
        public string LocationName { get; set; }
    }
}
