using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SyncLib.Messaging.Messages
{
    public class MessageFactory : Base
    {
        /// <summary>
        /// Reverses the GetBytes layout. It returns null on any failure, including null or empty
        /// input, an unknown type or bad JSON, and never throws.
        /// </summary>
        public static Message Create(byte[] pData)
        {
            Log.Debug("Creating Message");
            try
            {
                List<byte> lstData = new List<byte>(pData);

                Enum.MessageType eType = (Enum.MessageType)lstData.First();
                Log.Debug("Detected message type "+eType);

                // The header bytes are removed so that only the JSON remains for decoding.
                lstData.RemoveAt(0);
                
                Enum.MessageName eName = (Enum.MessageName)lstData.First();
                Log.Debug("Detected message name "+eName);
                lstData.RemoveAt(0);
                string messageType = "";

                // Event-family types resolve under Events.<type>.<name>. All others resolve under
                // Messages.<type>.<name>; for example, Response plus ACK gives
                // SyncLib.Messaging.Messages.Response.ACK.
                switch (eType)
                {
                    case Enum.MessageType.Subscribe:
                        messageType = "SyncLib.Messaging.Messages.Events." + eType.ToString() + "." + eName.ToString();
                        break;
                    case Enum.MessageType.UnSubscribe:
                        messageType = "SyncLib.Messaging.Messages.Events." + eType.ToString() + "." + eName.ToString();
                        break;
                    case Enum.MessageType.Event:
                        messageType = "SyncLib.Messaging.Messages.Events." + eType.ToString() + "." + eName.ToString();
                        break;
                    default:
                        messageType = "SyncLib.Messaging.Messages." + eType.ToString() + "." + eName.ToString();
                        break;
                }

                Log.Debug("Creating message of type " + messageType);
                // Type.GetType with a name that is not assembly-qualified searches only the
                // calling assembly and mscorlib, so message classes must live in this assembly.
                Type objType = Type.GetType(messageType);

                if (objType != null)
                {
                    var jsonData = Encoding.UTF8.GetString(lstData.ToArray());
                    Log.Debug("Creating message based on json:");
                    Log.Debug(jsonData);

                    // Yields null if the resolved type does not derive from Message.
                    return JsonConvert.DeserializeObject(jsonData, objType) as Message;
                }
                Log.Debug("Unable to find message of type " + messageType );
            }
            catch (Exception objException)
            {
                Log.Error("Failed to create message, ignoring");
                Log.Error(objException);
            }
            return null;
        }
    }
}
