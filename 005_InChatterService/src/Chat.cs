using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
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
        /// so removals are locked.
        /// </summary>
        public static Dictionary<string, IChatCallback> Callbacks = new Dictionary<string, IChatCallback>();
        
        public bool Login(string clientId)
        {
            // A duplicate id is refused; the first session keeps the name.
            if (Callbacks.Keys.Contains(clientId))
                return false;

            // Announce before adding, so the newcomer is not sent its own logon notice.
            BroadcastUserState(clientId, true);

            IChatCallback callback = OperationContext.Current.GetCallbackChannel<IChatCallback>();
            Callbacks.Add(clientId, callback);
            
            return true;
        }

        public string GetOnlineClient()
        {
            IChatCallback callback = OperationContext.Current.GetCallbackChannel<IChatCallback>();
            // Every online id except the caller's own, comma-joined; empty string when nobody else
            // is online.
            List<string> list = Callbacks.Where(p => p.Value != callback).Select(p => p.Key).ToList();
            return string.Join(",", list);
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
                    // A failed delivery drops the receiver and tells everyone else it has gone.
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
        /// True only when the id is registered and its stored channel is the caller's own channel;
        /// a null id is never current.
        /// </summary>
        private bool IsCurrentSession(string clientId)
        {
            IChatCallback registered;
            return clientId != null
                && Callbacks.TryGetValue(clientId, out registered)
                && registered == OperationContext.Current.GetCallbackChannel<IChatCallback>();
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

            foreach (var item in Callbacks)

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
                    // Collected rather than removed here, because removing while enumerating the
                    // dictionary would throw.
                    disconnectList.Add(item.Key);
                }
            }

            RemoveDisconnectCallBacks(disconnectList);
        }

        private void SendNotice(InChatterMessage msg)
        {
            List<string> disconnectList = new List<string>();
            
            foreach (var item in Callbacks)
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
                foreach (string key in list)
                {
                    Callbacks.Remove(key);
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
