/*
 * Acts as the client's single message hub. One lazily created instance owns the duplex chat client
 * and its callback, relays what the server pushes, and exposes events that other code raises
 * through the public On* methods. Messages of type notice or msg are saved locally and announced
 * with a sound before each pushed message reaches MessageReceived. Login must run before the
 * database methods, since it sets DbUrl from the current client id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InChatter.Client.Service.ChatServer;
using System.ServiceModel;
using NDatabase;
using NDatabase.Api;
using System.Web.Script.Serialization;
using System.Media;



namespace InChatter.Client.Service
{
    /// <summary>
    /// 聊天消息中心
    /// </summary>
    public class ChatMsgCenter
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds one instance on first access, thread-safely,
        /// through the public constructor.
        /// </summary>
        public static ChatMsgCenter Instance { get { return _Instance.Value; } }
        private static Lazy<ChatMsgCenter> _Instance = new Lazy<ChatMsgCenter>();
        /// <summary>
        /// 消息到达事件（客户端收到服务器转发过来的消息）
        /// </summary>
        public event Action<InChatterMessage> MessageReceived;

        /// <summary>
        /// 消息已经被阅读的事件（服务器中，消息已经被转发一次了）
        /// </summary>
        public event Action<InChatterMessage> MessageRead;

        /// <summary>
        /// 消息池里面收到新消息
        /// </summary>
        public event Action<InChatterMessage> MessagePoolReceivedNew;

        /// <summary>
        /// 消息池里面，消息被忽略了
        ///
        /// 此处兼有两种意义，既包含自己忽略的消息，也包括别人忽略了你的消息
        /// </summary>
        public event Action<InChatterMessage> MessageIgnored;

        /// <summary>
        /// 读取方式改变
        /// </summary>
        public event Action<string, string> TypeChanged;

        /// <summary>
        /// 某个客户端登陆
        /// </summary>
        public event Action<string> ClientLogin;

        /// <summary>
        /// 请求阅读某些消息
        /// </summary>
        public event Action<IEnumerable<InChatterMessage>> RequestToRead;

        /// <summary>
        /// 消息数量发生改变
        /// </summary>
        public event Action<int> MessageCountChanged;
        /// <summary>
        /// Each On* method raises its event only when a handler is attached, so with none it does
        /// nothing.
        /// </summary>
        public void OnMessageCountChanged(int count)
        {
            if(MessageCountChanged!=null)
                MessageCountChanged(count);

        }
        public void OnMessagePoolReceivedNew(InChatterMessage msg)
        {
            if (MessagePoolReceivedNew != null)
                MessagePoolReceivedNew(msg);
        }
        public void OnMessageIgnored(InChatterMessage item)
        {
            if (MessageIgnored != null)
                MessageIgnored(item);
        }

        public void OnMessageRead(InChatterMessage msg)
        {
            if (MessageRead != null)
                MessageRead(msg);
        }
        public void OnRequestToRead(IEnumerable<InChatterMessage> msg)
        {
            if (RequestToRead != null)
                RequestToRead(msg);
        }

        /// <summary>
        /// 自己决定能否读消息 ,只有消息里只含有文字/表情时才有效，否则会强行弹聊天窗口，然后消息会成为已读取
        /// </summary>
        public Func<InChatterMessage,bool> MessageReadDirectly;

        /// <summary>
        /// With no delegate assigned the answer is false, so the message is not read directly.
        /// </summary>
        public bool OnMessageReadDirectly(InChatterMessage msg)
        {
            if (MessageReadDirectly != null)
                return MessageReadDirectly(msg);
            return false;
        }


        public void OnTypeChanged(string type, string id)
        {
            if (TypeChanged != null)
                TypeChanged(type, id);
        }
        public void OnClientLogin(string ids)
        {
            if (ClientLogin != null)
                ClientLogin(ids);
        }


        /// <summary>
        /// 本地消息数据库
        /// </summary>
        public String DbUrl { get; set; }
        /// <summary>
        /// 聊天通道
        /// </summary>
        private ChatClient Client { get; set; }
        /// <summary>
        /// 服务器回调对象
        /// </summary>
        private ChatCallback callback { get; set; }

        /// <summary>
        /// 构造消息中心
        /// </summary>
        public ChatMsgCenter()
        {
            callback = new ChatCallback();

            // The InstanceContext wraps the callback so server calls to ReceiveMsg land on this
            // object; binding settings come from the endpoint configuration named
            // NetTcpBinding_IChat.
            Client = new ChatClient(new InstanceContext(callback), "NetTcpBinding_IChat");

            callback.OnMessgeReceived += callback_OnMessgeReceived;
        }


        void callback_OnMessgeReceived(InChatterMessage message)
        {
            // Only notice and msg messages are persisted; the sound file is named after the type,
            // so a msg plays Sounds\msg.wav under the application's base directory.
            if (message.Type == "notice" || message.Type == "msg")
            {
                DataHelper.Save(message);

                using (var sound = new SoundPlayer(AppDomain.CurrentDomain.BaseDirectory + "Sounds\\" + message.Type + ".wav"))
                {
                    sound.Play();
                }
            }
            else if (message.Type == "logon" || message.Type == "logoff")
            {
                // Logon and logoff share one sound and are not saved; any other type is neither
                // saved nor played, but still reaches MessageReceived below.
                using (var sound = new SoundPlayer(AppDomain.CurrentDomain.BaseDirectory + "Sounds\\Global.wav"))
                {
                    sound.Play();
                }
            }

            if (MessageReceived != null)
            {
                MessageReceived(message);
            }
        }


        /// <summary>
        /// 登陆
        /// </summary>
        public void Login()
        {
            DbUrl = "Messages\\" + ClientContext.Current.ClientId + ".db";
            try
            {
                // Any login failure is swallowed and IsOnline stays unchanged; a refused id leaves
                // the client offline.
                ClientContext.Current.IsOnline = Client.Login(ClientContext.Current.ClientId);

            }
            catch
            {
            }
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        public void SendMsg(InChatterMessage message)
        {

            // The message is saved locally before it goes to the server, and it is sent with
            // IsRead set to false.
            DataHelper.Save(message);
            message.IsRead = false;


            Client.SendMsg(message);
        }
        /// <summary>
        /// 退出登陆
        /// </summary>
        public void Logout()
        {
            // Uses the id of whichever context is current at call time, which is why the
            // ClientContext setter calls this before replacing it; exceptions are not caught here.
            Client.Logout(ClientContext.Current.ClientId);
        }
        /// <summary>
        /// 读取所有已读过的消息
        /// </summary>
        public List<InChatterMessage> ReadAllMessage()
        {
            if (string.IsNullOrEmpty(DbUrl))
                return null;

            // Interning yields one string object per path value, so every lock on the same DbUrl
            // text shares one monitor even when the strings were built separately.
            lock (string.Intern(DbUrl))
            {
                using (var odb = OdbFactory.Open(DbUrl))
                {
                    var result = odb.QueryAndExecute<InChatterMessage>().Where(p => p.IsRead).ToList();

                    // The cutoff is midnight one month before today, formatted for string
                    // comparison; read messages whose SendTime sorts earlier are deleted from the
                    // database and dropped from the result.
                    var last = DateTime.Now.Date.AddMonths(-1).ToString("yyyy-MM-dd HH:mm:ss");
                    for (int i = 0; i < result.Count; i++)
                    {
                        if (result[i].SendTime.CompareTo(last) < 0)
                        {
                            odb.Delete(result[i]);
                            result.RemoveAt(i);
                            // Stepping back after RemoveAt keeps the element that shifted into
                            // slot i from being skipped.
                            i--;
                        }
                    }

                    return result;
                }
            }
        }

        public void GetLocalUnReadMsg()
        {
            try
            {

                // If DbUrl is still null, string.Intern throws and the empty catch makes the whole
                // call a no-op.
                lock (string.Intern(DbUrl))
                {
                    using (var odb = OdbFactory.Open(DbUrl))
                    {
                        // Unread messages are filtered in the query, then sorted by SendTime in
                        // memory, so handlers get them oldest first by string order.
                        var result = odb.AsQueryable<InChatterMessage>().Where(item => item.IsRead == false).ToList().OrderBy(p => p.SendTime);
                        foreach (var item in result)
                        {
                            if (MessageReceived != null)
                            {
                                // Stored unread messages are replayed through the same event as
                                // live ones, but without saving again or playing a sound.
                                MessageReceived(item);
                            }
                        }
                    }
                }
            }
            catch { }

        }
        /// <summary>
        /// 收离线消息
        /// </summary>
        public void ReceiveLeaveMsg()
        {
            if (Client == null)
                return;

            try
            {
                // Failures here are swallowed, unlike GetOnlineClient, which lets exceptions reach
                // the caller.
                Client.ReceiveLeaveMsg();
            }
            catch { }
        }

        /// <summary>
        /// 获得在线用户
        /// </summary>
        public string GetOnlineClient()
        {
            if (Client == null)
                return "";

            return Client.GetOnlineClient();
        }
        /// <summary>
        /// 同步所有客户端 到服务器
        /// </summary>
        public void SynchronousAllClients()
        {
            if (Client == null)
                return;

            JavaScriptSerializer js = new JavaScriptSerializer();
            Dictionary<string, string> clients = new Dictionary<string, string>();
            // Clients are keyed by id and the first name seen for a duplicate id wins; the map is
            // sent as a JSON object such as {"u1":"Name1"}.
            foreach (var item in ClientContext.AllClients)
            {
                if (!clients.ContainsKey(item.ClientId))
                {
                    clients.Add(item.ClientId, item.ClientName);
                }
            }

            Client.SynchronousAllClients(js.Serialize(clients));
        }
    }
}
