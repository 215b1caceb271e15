/*
 * User control that keeps the static ClientContext.AllClients list and ClientContext.Current in
 * step with its LoginId and ClientsSource dependency properties. A change to ClientsSource
 * rebuilds the list and looks Current up again by LoginId, and a change to LoginId looks it up in
 * the existing list. Either property can therefore be set first: a LoginId that arrives while the
 * list is empty is picked up later, when ClientsSource is set. On load the control hides both
 * singleton windows and, if the current client is online, runs a fixed sequence of ChatMsgCenter
 * calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using InChatter.Client.WPFClient.ViewModel;
using System.Collections;
using InChatter.Client.Service;

namespace InChatter.Client.WPFClient.View
{
    /// <summary>
    /// MessageControl.xaml 的交互逻辑
    /// </summary>
    public partial class MessageControl : UserControl
    {
        MessageControlViewModel model;
        public MessageControl()
        {
            InitializeComponent();
            model = new MessageControlViewModel();
            this.DataContext = model;
        }

        #region 依赖属性
        /// <summary>
        /// Defaults to an empty string, and LoginIdChanged runs whenever the value changes.
        /// </summary>
        public static DependencyProperty LoginIdProperty = DependencyProperty.Register("LoginId", typeof(string), typeof(MessageControl), new PropertyMetadata("", LoginIdChanged));
        public string LoginId
        {
            get
            {
                return this.GetValue(LoginIdProperty) as string;
            }
            set
            {
                this.SetValue(LoginIdProperty, value);
             
            }
        }
        private static void LoginIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // With no clients loaded, Current is left as it is; ClientsSourceChanged later applies
            // the LoginId.
            if (ClientContext.AllClients == null || ClientContext.AllClients.Count == 0)
            {
                return;
            }
            if (e.NewValue == null)
            {
                ClientContext.Current = null;
            }
            else
            {
                // FirstOrDefault yields null when no ClientId matches, so an unknown id clears
                // Current; for example, LoginId "b" with only client "a" gives null.
                ClientContext.Current = ClientContext.AllClients.FirstOrDefault(client => client.ClientId == e.NewValue.ToString());
            }
        }
        public static DependencyProperty ClientsSourceProperty = DependencyProperty.Register("ClientsSource", typeof(IEnumerable), typeof(MessageControl), new PropertyMetadata(null, ClientsSourceChanged));
        public IEnumerable ClientsSource
        {
            get
            {
                return this.GetValue(ClientsSourceProperty) as IEnumerable;
            }
            set
            {
                this.SetValue(ClientsSourceProperty, value);
            }
        }
        private static void ClientsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The list is cleared and refilled rather than replaced, so the shared static list
            // object stays the same; each item is cast to ClientContext, so any other item type
            // throws InvalidCastException.
            ClientContext.AllClients.Clear();
            if (e.NewValue != null)
            {
                foreach (var item in e.NewValue as IEnumerable)
                {
                    ClientContext.AllClients.Add((ClientContext)item);
                }
            }
            MessageControl control = d as MessageControl;
            // With no LoginId yet, Current keeps whatever value it had.
            if (string.IsNullOrEmpty(control.LoginId))
            {
                return;
            }
            ClientContext.Current = ClientContext.AllClients.FirstOrDefault(client => client.ClientId == control.LoginId);
        }

        #endregion

        /// <summary>
        /// 点击图片打开聊天窗口
        /// </summary>
        private void imageNoEmail_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Shows the singleton chat window, creating it on first use.
            MainWindow.Instance.Visibility = Visibility.Visible;
            MainWindow.Instance.Activate();
        }

        /// <summary>
        /// 控件加载完成响应
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
            // Reading Instance builds each singleton window here and then hides it; the pool
            // window's constructor makes the application main window its owner.
            MessagePoolWindow.Instance.Visibility = Visibility.Hidden;
            MainWindow.Instance.Visibility = Visibility.Hidden;

            if (ClientContext.Current != null && ClientContext.Current.IsOnline)
            {
                // The string from GetOnlineClient goes to OnClientLogin, and SynchronousAllClients
                // runs only when that string is null or empty; unread local messages and leave
                // messages are fetched after that.
                var client = ChatMsgCenter.Instance.GetOnlineClient();

                ChatMsgCenter.Instance.OnClientLogin(client);
                if (string.IsNullOrEmpty(client))
                {
                    ChatMsgCenter.Instance.SynchronousAllClients();
                }
                ChatMsgCenter.Instance.GetLocalUnReadMsg();
                ChatMsgCenter.Instance.ReceiveLeaveMsg();
               


            }
        }
    }
}
