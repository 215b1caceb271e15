/*
 * Client side of a sessionful duplex WCF chat service. InChatterMessage carries the service's data
 * contract name and namespace, so its serialized form matches the service's own message class.
 * IChat is the request contract, and the server pushes messages back through
 * IChatCallback.ReceiveMsg. ChatClient forwards every IChat call unchanged to the generated
 * Channel.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace InChatter.Client.Service.ChatServer
{
    /// <summary>
    /// The service's message, under the data contract name and namespace of its class.
    /// </summary>
    [DataContract(Name = "InChatterMessage", Namespace = "http://schemas.datacontract.org/2004/07/InChatter.Service.Data")]
    public class InChatterMessage
    {
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string SenderID { get; set; }

        [DataMember]
        public string ReceiverID { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Content { get; set; }

        [DataMember]
        public string SendTime { get; set; }

        [DataMember]
        public bool IsRead { get; set; }
    }

    [ServiceContract(Namespace = "http://inchatter.example/", ConfigurationName = "ChatServer.IChat",
    SessionMode = SessionMode.Required,
    CallbackContract = typeof(IChatCallback))]
    public interface IChat
    {
        /// <summary>
        /// This is the only initiating operation, so under SessionMode.Required a session must
        /// begin with Login; WCF refuses any other call made first on a new channel.
        /// </summary>
        [OperationContract(IsInitiating = true, IsOneWay = false)]
        bool Login(string clientId);

        /// <summary>
        /// The call is one-way: it returns once the message is sent and gets no reply or fault from
        /// the service operation.
        /// </summary>
        [OperationContract(IsInitiating = false, IsOneWay = true)]
        void SendMsg(InChatterMessage message);

        [OperationContract(IsInitiating = false)]
        string GetOnlineClient();

        /// <summary>
        /// This call ends the session, and the channel accepts no further calls after it; as a
        /// one-way call it does not wait for the service to finish.
        /// </summary>
        [OperationContract(IsInitiating = false, IsTerminating = true, IsOneWay = true)]
        void Logout(string clientId);

        [OperationContract(IsInitiating = false, IsOneWay = true)]
        void SynchronousAllClients(string clients);

        [OperationContract(IsInitiating = false, IsOneWay = true)]
        void ReceiveLeaveMsg();
    }

    public interface IChatCallback
    {
        [OperationContract(IsOneWay = true)]
        void ReceiveMsg(InChatterMessage message);
    }

    public class ChatClient : DuplexClientBase<IChat>, IChat
    {
        /// <summary>
        /// The callbackInstance must wrap the object that implements IChatCallback, because the
        /// service's ReceiveMsg calls arrive there. The endpointConfigurationName selects the
        /// endpoint from the application configuration.
        /// </summary>
        public ChatClient(InstanceContext callbackInstance, string endpointConfigurationName)
            : base(callbackInstance, endpointConfigurationName)
        {
        }

        public bool Login(string clientId)
        {
            return Channel.Login(clientId);
        }

        public void SendMsg(InChatterMessage message)
        {
            Channel.SendMsg(message);
        }

        public string GetOnlineClient()
        {
            return Channel.GetOnlineClient();
        }

        public void Logout(string clientId)
        {
            Channel.Logout(clientId);
        }

        public void SynchronousAllClients(string clients)
        {
            Channel.SynchronousAllClients(clients);
        }

        public void ReceiveLeaveMsg()
        {
            Channel.ReceiveLeaveMsg();
        }
    }
}
