using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Web.Script.Serialization;
using InChatter.Service.Data;

namespace InChatter.Service
{
    // Define a service contract.
    [ServiceContract(Namespace = "http://inchatter.example/",
    SessionMode = SessionMode.Required,
    CallbackContract = typeof(IChatCallback))]
    public interface IChat
    {
        [OperationContract(IsInitiating = true, IsOneWay = false)]
        bool Login(string clientId);

        [OperationContract(IsInitiating = false, IsOneWay = true)]
        void SendMsg(InChatterMessage message);

        [OperationContract(IsInitiating = false)]
        string GetOnlineClient();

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

    public class Chat : IChat
    {
        /// <summary>
        /// Keyed by client id; one callback channel per signed-in client. Shared by every session,
        /// so every change and enumeration is locked.
        /// </summary>
        public static Dictionary<string, IChatCallback> Callbacks = new Dictionary<string, IChatCallback>();

        /// <summary>
        /// The ids of every known client, as the last SynchronousAllClients sent them.
        /// </summary>
        public static List<string> AllClients = new List<string>();

        /// <summary>
        /// Messages kept for known clients that were offline, keyed by receiver id, oldest first.
        /// </summary>
        public static Dictionary<string, List<InChatterMessage>> LeaveMessages = new Dictionary<string, List<InChatterMessage>>();
        
        public bool Login(string clientId)
        {
            lock (Callbacks)
            {
                // A duplicate id is refused; the first session keeps the name.
                if (Callbacks.Keys.Contains(clientId))
                    return false;

                // Announce before adding, so the newcomer is not sent its own logon notice.
                BroadcastUserState(clientId, true);

                Callbacks.Add(clientId, OperationContext.Current.GetCallbackChannel<IChatCallback>());
            }
            
            return true;
        }

        public string GetOnlineClient()
        {
            string sessionId = OperationContext.Current.SessionId;
            // Every online id except the caller's own, comma-joined; empty string when nobody else
            // is online.
            return string.Join(",", OnlineClients().Where(p => ((IContextChannel)p.Value).SessionId != sessionId).Select(p => p.Key));
        }

        public void SendMsg(InChatterMessage message)
        {
            if (message == null)
                return;

            // Drops messages whose SenderID is not bound to this session's channel, so one client
            // cannot speak under another's id.
            if (!IsCurrentSession(message.SenderID))
                return;

            if (message.Type == "notice")
            {
                SendNotice(message);
            }
            else if (message.Type == "msg")
            {
                try
                {
                    // An unknown ReceiverID throws here too, so the catch also runs for ids that
                    // are not online.
                    Callbacks[message.ReceiverID].ReceiveMsg(message);
                }
                catch
                {
                    // A failed delivery keeps the message for a known receiver, drops the receiver
                    // and tells everyone else it has gone.
                    KeepLeaveMsg(message);
                    RemoveClient(message.ReceiverID);
                }
            }
        }

        public void Logout(string clientId)
        {
            try
            {
                if (IsCurrentSession(clientId))
                {
                    RemoveClient(clientId);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Replaces the known clients with the ids of a JSON object that maps id to name.
        /// </summary>
        public void SynchronousAllClients(string clients)
        {
            var all = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(clients);
            AllClients = all.Keys.ToList();
        }

        /// <summary>
        /// Sends the caller the messages kept for it while it was offline, oldest first, and
        /// forgets them; a caller that has not logged in gets nothing.
        /// </summary>
        public void ReceiveLeaveMsg()
        {
            string sessionId = OperationContext.Current.SessionId;
            var client = OnlineClients().FirstOrDefault(p => ((IContextChannel)p.Value).SessionId == sessionId);
            List<InChatterMessage> messages;
            lock (LeaveMessages)
            {
                if (client.Key == null || !LeaveMessages.TryGetValue(client.Key, out messages))
                    return;
                LeaveMessages.Remove(client.Key);
            }

            foreach (var message in messages)
            {
                client.Value.ReceiveMsg(message);
            }
        }

        private void KeepLeaveMsg(InChatterMessage message)
        {
            if (!AllClients.Contains(message.ReceiverID))
                return;

            lock (LeaveMessages)
            {
                List<InChatterMessage> messages;
                if (!LeaveMessages.TryGetValue(message.ReceiverID, out messages))
                {
                    messages = new List<InChatterMessage>();
                    LeaveMessages.Add(message.ReceiverID, messages);
                }
                messages.Add(message);
            }
        }

        /// <summary>
        /// True only when the id is registered and its stored channel belongs to the caller's own
        /// session; a null id is never current.
        /// </summary>
        private bool IsCurrentSession(string clientId)
        {
            IChatCallback registered;
            return clientId != null
                && Callbacks.TryGetValue(clientId, out registered)
                && ((IContextChannel)registered).SessionId == OperationContext.Current.SessionId;
        }

        /// <summary>
        /// A copy of the online clients taken under the lock, safe to enumerate while other
        /// sessions log in or out.
        /// </summary>
        private static List<KeyValuePair<string, IChatCallback>> OnlineClients()
        {
            lock (Callbacks)
            {
                return Callbacks.ToList();
            }
        }

        private void RemoveClient(string clientId)
        {
            try
            {
                lock (Callbacks)
                {
                    Callbacks.Remove(clientId);
                }

                BroadcastUserState(clientId, false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds one logon or logoff message per online client, with SendTime as local time like
        /// "2024-01-31 14:05:09".
        /// </summary>
        private void BroadcastUserState(string clientId, bool isLogin)
        {
            List<string> disconnectList = new List<string>();

            foreach (var item in OnlineClients())

            {
                InChatterMessage message = new InChatterMessage();
                message.Content = "";
                message.SenderID = clientId;
                message.ReceiverID = item.Key;
                if (isLogin)
                {
                    message.Type = "logon";
                }
                else
                {
                    message.Type = "logoff";
                }
                message.SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                try
                {
                    item.Value.ReceiveMsg(message);
                }
                catch
                {
                    // Collected rather than removed here, so the dead are removed together first.
                    disconnectList.Add(item.Key);
                }
            }

            RemoveDisconnectCallBacks(disconnectList);
        }

        private void SendNotice(InChatterMessage msg)
        {
            List<string> disconnectList = new List<string>();
            
            foreach (var item in OnlineClients())
            {
                try
                {
                    item.Value.ReceiveMsg(msg);
                }
                catch
                {
                    disconnectList.Add(item.Key);
                }
            }

            RemoveDisconnectCallBacks(disconnectList);
        }

        /// <summary>
        /// Removes all dead keys first, so the logoff broadcasts that follow never address another
        /// dead client in the list.
        /// </summary>
        private void RemoveDisconnectCallBacks(List<string> list)
        {
            if (list.Count > 0)
            {
                lock (Callbacks)
                {
                    foreach (string key in list)
                    {
                        Callbacks.Remove(key);
                    }
                }

                foreach (string key in list)
                {
                    // Each broadcast may find more dead clients and recurse; this ends because
                    // every pass removes at least one entry.
                    BroadcastUserState(key, false);
                }
            }
        }
    }
}
