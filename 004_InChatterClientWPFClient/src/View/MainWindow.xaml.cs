/*
 * Code-behind for the single chat window, which shows the conversation bound to a
 * MainWindowViewModel. The view model reaches the window through two delegates set in the
 * constructor: one scrolls to the newest message and one brings the window to the front. Typed
 * text goes from the rich text box to SendMsgCommand, and the box is then cleared. The send-key
 * mode stored in MessageConfig decides how key-ups are handled, and choosing a radio button
 * changes that mode and saves it. Closing only hides the window, so the one instance can be shown
 * again.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using InChatter.Client.WPFClient.ViewModel;
using InChatter.Client.Service;
using System.Threading;

namespace InChatter.Client.WPFClient.View
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Created lazily by Instance; because the constructor is private, this is the only way to
        /// get the window.
        /// </summary>
        private static MainWindow _Instance;
        internal static MainWindow Instance
        {
            get
            {
                // The first access builds the window, and every later access returns that same
                // object.
                if (_Instance == null)
                {
                    _Instance = new MainWindow();
                }
                return _Instance;
            }
        }
        MainWindowViewModel model;
        private MainWindow()
        {
            InitializeComponent();
            model = new MainWindowViewModel();
            this.DataContext = model;
            // Runs after InitializeComponent because it walks the children of spMode, which exist
            // only once the XAML has loaded.
            SetCheck();
            // The view model calls these delegates instead of touching the window's controls
            // itself.
            model.MessageItemChanged = MessageItemsChanged;
            model.RequestToChat = model_RequestToChat;
        }

        void model_RequestToChat()
        {
            // Re-shows a window hidden by OnClosing, then Activate brings it to the front.
            if (this.Visibility != Visibility.Visible)
            {
                this.Visibility = Visibility.Visible;
            }
            this.Activate();
        }
        void MessageItemsChanged()
        {
            // Guard needed because Items[Count - 1] would throw on an empty list.
            if (lbMessage.Items.Count > 0)
            {
                this.lbMessage.ScrollIntoView(this.lbMessage.Items[this.lbMessage.Items.Count - 1]);
            }
        }
        void SendMsg()
        {
            // The range spans the whole document, so all the text is sent as plain text and its
            // formatting is dropped.
            TextRange textRange = new TextRange(rtbSend.Document.ContentStart, rtbSend.Document.ContentEnd);
            model.SendMsgCommand.Execute(textRange.Text);
            // The same range clears the box after the command has been given the text.
            textRange.Text = "";
            rtbSend.Focus();
        }

        private void SetCheck()
        {
            // Falls back to "Enter" when no mode is saved, so the loop below compares Tags against
            // a real value.
            if (string.IsNullOrEmpty(MessageConfig.Instance.SendMode))
            {
                MessageConfig.Instance.SendMode = "Enter";
            }
            RadioButton rb;
            foreach (var item in spMode.Children)
            {
                rb=item as RadioButton;
                // Checks the first radio button whose Tag equals the saved mode, then stops.
                if (rb.Tag.ToString() == MessageConfig.Instance.SendMode)
                {
                    rb.IsChecked = true;
                    break;
                }
            }
        }
        private void rtbSend_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // In Enter mode every key-up is marked handled, but only a bare Return sends; for
            // example, Ctrl+Return has Control as its modifier, so it does not send.
            if (MessageConfig.Instance.SendMode == "Enter")
            {
                e.Handled = true;
                if ((e.Key == Key.Return) && e.KeyboardDevice.Modifiers == ModifierKeys.None)
                {
                    SendMsg();

                }
            }
            else if (MessageConfig.Instance.SendMode == "Ctrl+Enter")
            {
                // In Ctrl+Enter mode only that chord is handled, so other keys, including a plain
                // Return, pass through to the box.
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Return)
                {
                    e.Handled = true;
                    SendMsg();

                }
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The Tag string becomes the mode that rtbSend_PreviewKeyUp compares on the next
            // key-up.
            MessageConfig.Instance.SendMode = ((RadioButton)(sender)).Tag.ToString();
            // Saving runs on a pool thread so the UI thread does not wait for it.
            ThreadPool.QueueUserWorkItem((obj) =>
            {
                MessageConfig.SaveConfig();
            });
        }
        private void ChangeMode_Click(object sender, RoutedEventArgs e)
        {
            popMode.IsOpen = true;
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            SendMsg();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling the close and hiding the window keeps the single instance alive for
            // Instance and model_RequestToChat to show again.
            e.Cancel = true;
            this.Visibility = Visibility.Hidden;

        }
    }
}
