/*
 * Holds one chat user's id, name, online flag and count, and raises PropertyChanged when the flag
 * or count changes. A static collection lists all clients and a static Current marks the active
 * one. Assigning Current drives the session: it logs out the previous client if it is online,
 * swaps in the new context, logs it in through ChatMsgCenter, and then raises ClientChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace InChatter.Client.Service
{
    /// <summary>
    /// 客户端上下文
    /// </summary>
    public class ClientContext : INotifyPropertyChanged
    {
        /// <summary>
        /// 所有的客户端
        /// </summary>
        public static ObservableCollection<ClientContext> AllClients = new ObservableCollection<ClientContext> ();


        /// <summary>
        /// Starts as an empty-id placeholder; it is null while the message control has no login id.
        /// </summary>
        private static ClientContext _Instance = new ClientContext();
        /// <summary>
        /// 当前客户端上下文
        /// </summary>
        public static ClientContext Current
        {
            get
            {
                return _Instance;
            }
            set
            {
                // Equality is by ClientId only, so assigning a different object with the same id
                // does nothing: there is no logout, no login and no ClientChanged.
                if (!Equals(_Instance, value))
                {
                      //正在登陆，则断开之前的服务器连接
                    if (_Instance != null&&_Instance.IsOnline)
                    {
                        ChatMsgCenter.Instance.Logout();
                    }

                    _Instance = value;

                    if (value != null)
                    {
                        // Login runs after the assignment because it reads
                        // ClientContext.Current.ClientId to build the database path and log in;
                        // assigning null only logs out the old client.
                        ChatMsgCenter.Instance.Login();
                    }

                    // ClientChanged fires for every real change, including a switch to null.
                    OnClientChanged();
                }
            }
        }
      
        public string ClientId { get; set; }
        public string ClientName { get; set; }

        /// <summary>
        /// 空构造函数
        /// </summary>
        public ClientContext()
            : this("", "")
        {
        }
        /// <summary>
        /// 两个参数的构造函数
        /// </summary>
        public ClientContext(string clientId, string clientName)
            : this(clientId, clientName, false)
        {

        }

        /// <summary>
        /// 3个参数的构造函数
        /// </summary>
        public ClientContext(string clientId, string clientName, bool isOnline)
        {
            ClientId = clientId;
            ClientName = clientName;

            // Going through the property raises PropertyChanged, though no handler can be attached
            // yet during construction.
            IsOnline = isOnline;
        }

        private bool _IsOnline = false;
        public bool IsOnline
        {
            get
            {
                return _IsOnline;
            }
            set
            {
                _IsOnline = value;
                OnPropertyChanged("IsOnline");
            }
        }

        private int _Count = 0;
        public int Count
        {
            get
            {
                return _Count;
            }
            set
            {
                _Count = value;
                // Count has no rules of its own; any value is stored and announced to bound views.
                OnPropertyChanged("Count");
            }
        }

        /// <summary>
        /// Name, online flag and count are ignored, and a null or non-ClientContext argument is
        /// never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            ClientContext context = obj as ClientContext;
            if (context != null && this.ClientId == context.ClientId)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Static, so one set of handlers hears about every change of Current.
        /// </summary>
        public static event Action ClientChanged;
        /// <summary>
        /// 客户端改变通知
        /// </summary>
        public static void OnClientChanged()
        {
            if (ClientChanged != null)
            {
                ClientChanged();
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// 属性改变事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 属性改变
        /// </summary>
        /// <param name="property">属性名</param>
        public void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion
    }
}
