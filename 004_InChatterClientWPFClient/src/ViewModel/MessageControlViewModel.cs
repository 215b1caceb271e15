/*
 * Holds the number of messages waiting to be read, for binding in the view: ChatMsgCenter's
 * MessageCountChanged event sets MessageCount, and its setter raises PropertyChanged so the view
 * updates.
 */
using InChatter.Client.Service;
using System.ComponentModel;

namespace InChatter.Client.WPFClient.ViewModel
{
    public class MessageControlViewModel : INotifyPropertyChanged
    {
        private int _MessageCount;
        /// <summary>
        /// 消息池里等待阅读的消息数量
        /// </summary>
        public int MessageCount
        {
            get
            {
                return _MessageCount;
            }
            set
            {
                _MessageCount = value;
                OnPropertyChanged("MessageCount");
            }
        }

        public MessageControlViewModel()
        {
            // The count stays 0 until the center first raises the event.
            ChatMsgCenter.Instance.MessageCountChanged += count => MessageCount = count;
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
