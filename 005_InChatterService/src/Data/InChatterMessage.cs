using System.Runtime.Serialization;

namespace InChatter.Service.Data
{
    /// <summary>
    /// The message that passes between the service and its clients.
    /// </summary>
    [DataContract]
    public class InChatterMessage
    {
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string SenderID { get; set; }

        [DataMember]
        public string ReceiverID { get; set; }

        /// <summary>
        /// "msg", "notice", "logon" or "logoff".
        /// </summary>
        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Content { get; set; }

        /// <summary>
        /// Local time as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        [DataMember]
        public string SendTime { get; set; }

        [DataMember]
        public bool IsRead { get; set; }
    }
}
