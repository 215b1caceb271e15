/*
 * View model for the message pool window, holding unhandled messages with the newest first. It
 * listens to ChatMsgCenter events: a new message is either passed to DataHelper.ReadMsg or
 * inserted into the pool, which expands the popup. Every removal goes through
 * Instance_MessageRead, which marks the message read, saves it with DataHelper.Update and reports
 * the new count. Ignoring also calls OnMessageIgnored for each message, and processing first
 * passes the matching messages, oldest first, to OnRequestToRead. MessageShowOrClose is called
 * without a null check, so it must be set before any event or command fires.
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
    public class MessagePoolWindowViewModel
    {

        /// <summary>
        /// Set by MessagePoolWindow to its ExpandMessageOrClose; true opens the popup and false
        /// collapses it.
        /// </summary>
        internal Action<bool> MessageShowOrClose { get; set; }

        /// <summary>
        /// Index 0 holds the newest message, because new messages are inserted at the front.
        /// </summary>
        private ObservableCollection<InChatterMessage> m_Messages = new ObservableCollection<InChatterMessage>();
        public ObservableCollection<InChatterMessage> Messages
        {
            get
            {
                return m_Messages;
            }
            set
            {
                m_Messages = value;
                OnPropertyChanged("Messages");
            }
        }
        public DelegateCommand ExcuteCloseMessage { get; private set; }

        public DelegateCommand<object> ExcuteLinkOrIgnoreMesssge { get; private set; }


        public MessagePoolWindowViewModel()
        {
            ChatMsgCenter.Instance.MessageReceived += Instance_ReceivedMessageEvent;
            ChatMsgCenter.Instance.MessageRead += Instance_MessageRead;
            ChatMsgCenter.Instance.TypeChanged += Instance_TypeChanged;
            ExcuteCloseMessage = new DelegateCommand(() =>
            {
                MessageShowOrClose(false);
            });
            // A single message is processed and a list of messages is ignored; any other argument
            // does nothing.
            ExcuteLinkOrIgnoreMesssge = new DelegateCommand<object>((obj) =>
            {
                if (obj is InChatterMessage) //处理消息
                {
                    ProcessMessge(obj as InChatterMessage);
                }
                else if (obj is IList<InChatterMessage>) //忽略消息
                {
                    IgnoreMessge(obj as IList<InChatterMessage>);
                }
            });
        }


        /// <summary>
        /// 收到服务器推送的新消息
        /// </summary>
        void Instance_ReceivedMessageEvent(InChatterMessage msg)
        {
            // This call comes before the type check, so logon and logoff messages are passed to it
            // too.
            var readDirectly = ChatMsgCenter.Instance.OnMessageReadDirectly(msg);

            if (msg.Type == "logon" || msg.Type == "logoff")
            {
                return; //退出 或者登录的消息不用打开消息中心
            }

            if (readDirectly)
            {
                DataHelper.ReadMsg(msg); //本地读取的话会发送已读消息回去.
            }
            else
            {
                // A message that is not read directly goes to the front of the pool, the popup
                // opens, and the new count is reported.
                Messages.Insert(0, msg);
                MessageShowOrClose(true);

                ChatMsgCenter.Instance.OnMessageCountChanged(Messages.Count);
                ChatMsgCenter.Instance.OnMessagePoolReceivedNew(msg);
            }
        }
        /// <summary>
        /// 收到消息已读
        /// </summary>
        void Instance_MessageRead(InChatterMessage msg)
        {
            // If msg is not in the pool, Remove changes nothing, but msg is still marked read and
            // updated.
            Messages.Remove(msg);
            ChatMsgCenter.Instance.OnMessageCountChanged(Messages.Count);
            msg.IsRead = true;

            DataHelper.Update(msg);
        }
        void Instance_TypeChanged(string type, string id)
        {
            List<InChatterMessage> msgs;
            // Types other than "msg" ignore every pooled message of that type, while "msg" narrows
            // the match to one sender; for example, ("msg", "u1") removes only chat messages from
            // u1.
            if (type != "msg")
            {
                // ToList takes a snapshot, so IgnoreMessge can remove items from Messages while it
                // loops.
                msgs = Messages.Where(p => p.Type == type).ToList();
                IgnoreMessge(msgs);
            }
            else
            {
                msgs = Messages.Where(p => p.Type == type && p.SenderID == id).ToList();
                IgnoreMessge(msgs);
            }
        }

        /// <summary>
        ///  忽略
        /// </summary>
        /// <param name="Messages"></param>
        private void IgnoreMessge(IList<InChatterMessage> Messages)
        {
            foreach (var item in Messages)
            {
                Instance_MessageRead(item); //把消息从消息列表中移除
                ChatMsgCenter.Instance.OnMessageIgnored(item); //发送已读消息
            }
            // The popup collapses once, after all the messages have been handled.
            MessageShowOrClose(false); 
        }

        private void ProcessMessge(InChatterMessage message)
        {
            List<InChatterMessage> msgs;
           
            // The popup collapses before the messages are handed on.
            MessageShowOrClose(false);

            //是消息对话  隐藏窗口,发送已读消息
            if (message.Type == "msg")
            {
                // Chat messages are grouped by sender and sorted oldest first, and the snapshot
                // lets the loop remove items from Messages.
                msgs = Messages.Where(p => p.SenderID == message.SenderID && p.Type == "msg").OrderBy(p => p.SendTime).ToList();
                ChatMsgCenter.Instance.OnRequestToRead(msgs);

                foreach (var item in msgs)
                {


                    Instance_MessageRead(item);
                    
                }
            }
            else//处理消息
            {
                // Other types are grouped by type alone, so one click handles every pooled message
                // of that type from all senders.
                msgs = Messages.Where(p => p.Type == message.Type).OrderBy(p => p.SendTime).ToList();
                ChatMsgCenter.Instance.OnRequestToRead(msgs);
                foreach (var item in msgs)
                {
                    

                    Instance_MessageRead(item);

                }
            }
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
