/*
 * View model for the chat window. It keeps one conversation (category) for each other client plus
 * a single notice category, and holds the messages shown for the selected one. Choosing a client
 * sets CurrentCategory through GetCategory, and setting CurrentCategory runs OpenCategory, which
 * tells ChatMsgCenter which conversation is active and rebuilds Messages from its read history.
 * The constructor wires it to the ChatMsgCenter singleton: logins and logon/logoff messages update
 * IsOnline flags, RequestToRead switches to a message's conversation, and MessageReadDirectly lets
 * the center hand over messages for the open conversation. ShowMessage skips duplicate IDs and
 * raises MessageItemChanged for the view.
 */
using InChatter.Client.Service;
using InChatter.Client.Service.ChatServer;
using InChatter.Client.WPFClient.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace InChatter.Client.WPFClient.ViewModel
{
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 显示的消息改变
        /// </summary>
        internal Action MessageItemChanged { get; set; }

        /// <summary>
        /// 请求打开聊天窗口
        /// </summary>
        internal Action RequestToChat { get; set; }

        /// <summary>
        /// 所有的客户端
        /// </summary>
        public ObservableCollection<ClientContext> Clients
        {
            get
            {
                return ClientContext.AllClients;
            }
        }

        /// <summary>
        /// 会话：每个聊天对象一个，另加一个通知
        /// </summary>
        public ObservableCollection<MessageCategory> Categories { get; private set; }

        /// <summary>
        /// 当前会话的消息
        /// </summary>
        public ObservableCollection<InChatterMessage> Messages { get; private set; }

        public DelegateCommand<string> SendMsgCommand { get; private set; }

        private MessageCategory _CurrentCategory;
        public MessageCategory CurrentCategory
        {
            get
            {
                return _CurrentCategory;
            }
            set
            {
                _CurrentCategory = value;
                OnPropertyChanged("CurrentCategory");
                // A null selection only clears the field: no conversation is opened, and Messages
                // keeps its last content.
                if (value != null)
                {
                    OpenCategory(value);
                }
            }
        }

        private ClientContext _CurrentClient;
        public ClientContext CurrentClient
        {
            get
            {
                return _CurrentClient;
            }
            set
            {
                _CurrentClient = value;
                OnPropertyChanged("CurrentClient");
                if (value != null)
                {
                    // GetCategory creates the conversation if it is missing, and the
                    // CurrentCategory setter then opens it and loads its history.
                    CurrentCategory = GetCategory("msg", value.ClientId);
                }
            }
        }

        public MainWindowViewModel()
        {
            Categories = new ObservableCollection<MessageCategory>();
            Messages = new ObservableCollection<InChatterMessage>();
            // Conversations for all known clients except the logged-in one are created here in
            // AllClients order, with the notice category last; clients added later get theirs on
            // first use of GetCategory.
            foreach (var client in ClientContext.AllClients.Where(p => !p.Equals(ClientContext.Current)))
            {
                GetCategory("msg", client.ClientId);
            }
            GetCategory("notice", "");

            ChatMsgCenter.Instance.ClientLogin += Instance_ClientLogin;
            ChatMsgCenter.Instance.MessageReceived += Instance_MessageReceived;
            ChatMsgCenter.Instance.RequestToRead += Instance_RequestToRead;
            // This delegate is assigned rather than added, so only the most recently built view
            // model receives directly read messages.
            ChatMsgCenter.Instance.MessageReadDirectly = ReadDirectly;
            SendMsgCommand = new DelegateCommand<string>(SendMsg);
        }

        /// <summary>
        /// 会话，没有则新建
        /// </summary>
        private MessageCategory GetCategory(string type, string id)
        {
            // For "msg" the id must match as well; any other type matches on type alone. So
            // GetCategory("notice", "x") returns the existing notice category, whose Id is "".
            var category = Categories.FirstOrDefault(p => p.Type == type && (type != "msg" || p.Id == id));
            if (category == null)
            {
                var client = ClientContext.AllClients.FirstOrDefault(p => p.ClientId == id);
                // The display name is the client's ClientName when the id is known and the raw id
                // otherwise; every non-msg category is named "Notice".
                category = new MessageCategory { Type = type, Id = id, CategoryName = type == "msg" ? (client != null ? client.ClientName : id) : "Notice" };
                Categories.Add(category);
            }
            return category;
        }

        /// <summary>
        /// 消息是否属于这个会话
        /// </summary>
        private static bool IsInCategory(InChatterMessage msg, MessageCategory category)
        {
            if (category.Type == "msg")
            {
                // Both directions count. For category "b", a message from me to b and one from b
                // to me both belong to it.
                return msg.Type == "msg" && (msg.SenderID == category.Id || msg.ReceiverID == category.Id);
            }
            return msg.Type == category.Type;
        }

        /// <summary>
        /// 打开会话：消息池放开这个会话的消息，然后显示历史消息
        /// </summary>
        private void OpenCategory(MessageCategory category)
        {
            // The center is told first, so it can release this conversation's pending messages.
            // The history is then read; a null history is treated as empty.
            ChatMsgCenter.Instance.OnTypeChanged(category.Type, category.Id);

            Messages.Clear();
            var history = ChatMsgCenter.Instance.ReadAllMessage() ?? new List<InChatterMessage>();
            // SendTime is fixed-width and runs from year down to second, so string order matches
            // time order.
            foreach (var item in history.Where(p => IsInCategory(p, category)).OrderBy(p => p.SendTime))
            {
                Messages.Add(item);
            }
            OnMessageItemChanged();
        }

        private void ShowMessage(InChatterMessage msg)
        {
            // A message already listed by ID is skipped, so one that arrives through both history
            // and ReadDirectly or RequestToRead appears once.
            if (!Messages.Any(p => p.ID == msg.ID))
            {
                Messages.Add(msg);
                OnMessageItemChanged();
            }
        }

        private void OnMessageItemChanged()
        {
            if (MessageItemChanged != null)
                MessageItemChanged();
        }

        private void SendMsg(string text)
        {
            // Trailing CR/LF characters are dropped. Empty text, no selection or the notice
            // category sends nothing, because only "msg" conversations have a receiver.
            text = (text ?? "").TrimEnd('\r', '\n');
            if (text.Length == 0 || CurrentCategory == null || CurrentCategory.Type != "msg")
                return;

            var msg = new InChatterMessage
            {
                ID = Guid.NewGuid().ToString(),
                SenderID = ClientContext.Current.ClientId,
                ReceiverID = CurrentCategory.Id,
                Type = "msg",
                Content = text,
                SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                IsRead = true
            };
            // After the center sends the message, it is added to the open conversation at once; it
            // was built with IsRead true, since the sender has already seen it.
            ChatMsgCenter.Instance.SendMsg(msg);
            ShowMessage(msg);
        }

        /// <summary>
        /// 登录后服务器返回的在线客户端
        /// </summary>
        void Instance_ClientLogin(string ids)
        {
            // The ids arrive comma-separated, and null is treated as empty. For example, "b,c"
            // marks clients b and c online.
            foreach (var id in (ids ?? "").Split(','))
            {
                SetOnline(id, true);
            }
        }

        void Instance_MessageReceived(InChatterMessage msg)
        {
            // Only presence messages are handled here; msg and notice messages reach the screen
            // through ReadDirectly or RequestToRead.
            if (msg.Type == "logon" || msg.Type == "logoff")
            {
                SetOnline(msg.SenderID, msg.Type == "logon");
            }
        }

        private void SetOnline(string id, bool isOnline)
        {
            var client = ClientContext.AllClients.FirstOrDefault(p => p.ClientId == id);
            // Ids that match no known client are ignored.
            if (client != null)
            {
                client.IsOnline = isOnline;
            }
        }

        /// <summary>
        /// 消息池请求阅读消息：打开消息所属的会话并显示
        /// </summary>
        void Instance_RequestToRead(IEnumerable<InChatterMessage> msgs)
        {
            var list = msgs.ToList();
            if (list.Count == 0)
                return;

            // The first message picks the conversation: its sender's for "msg", otherwise the
            // notice category. Setting CurrentCategory loads the history, and the whole batch is
            // then shown there, with duplicates skipped.
            var first = list[0];
            CurrentCategory = GetCategory(first.Type, first.Type == "msg" ? first.SenderID : "");
            foreach (var item in list)
            {
                ShowMessage(item);
            }
            if (RequestToChat != null)
                RequestToChat();
        }

        /// <summary>
        /// 属于当前会话的消息直接阅读
        /// </summary>
        bool ReadDirectly(InChatterMessage msg)
        {
            // Returning false leaves the message with the center. That happens when nothing is
            // open, when the type is logon/logoff, or when the message belongs to another
            // conversation. Otherwise the message is marked read, shown, and true is returned.
            if (CurrentCategory == null || (msg.Type != "msg" && msg.Type != "notice") || !IsInCategory(msg, CurrentCategory))
                return false;

            msg.IsRead = true;
            ShowMessage(msg);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
