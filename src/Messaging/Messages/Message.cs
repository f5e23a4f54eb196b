using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace SyncLib.Messaging.Messages
{
    [JsonObject]
    public abstract class Message
    {
        /// <summary>
        /// Derived from the runtime class name, so reading it throws if a class is not named after
        /// a MessageName value.
        /// </summary>
        [DataMember]
        public virtual Enum.MessageName Name { get { return (Enum.MessageName)System.Enum.Parse(typeof(Enum.MessageName), this.GetType().Name); } }
       
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public Guid TaskID { get; set; }

        public Enum.MessageType Type { get; private set; }

        public Message() { }
        public Message(Enum.MessageType pType, Guid pID)
        {
            Type = pType;
            ID = pID;

        }

        public byte[] GetBytes()
        {
            //Serialize the class to a JSON string

            string strJson = this.ToJson();

            // Wire layout is one type byte, one name byte, then UTF-8 JSON. Both enums must stay
            // within 0 to 255 to survive the one-byte header.
            List<byte> lstByte = new List<byte>()
            {
                (byte)Type,
                (byte)Name
            };
            lstByte.AddRange(Encoding.UTF8.GetBytes(strJson));
            return lstByte.ToArray();
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
