/*
 * Single popup that slides up from the bottom-right corner of the screen's work area to show
 * pooled messages. Its view model opens and collapses it through the MessageShowOrClose delegate,
 * which the constructor points at ExpandMessageOrClose. The window is moved by animating its Top
 * property with a storyboard, and it is hidden when the collapse animation completes. Close
 * requests are always cancelled, so the one instance stays alive.
 */
using InChatter.Client.WPFClient.ViewModel;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace InChatter.Client.WPFClient.View
{
    /// <summary>
    /// MessagePoolWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MessagePoolWindow : Window
    {
        MessagePoolWindowViewModel model;

        private static MessagePoolWindow _Instance;
        private MessagePoolWindow()
        {

            InitializeComponent();
            model = new MessagePoolWindowViewModel();
            this.DataContext = model;
            // The view model calls this delegate to open or collapse the popup without holding a
            // reference to the window.
            model.MessageShowOrClose=ExpandMessageOrClose;
            this.Owner = Application.Current.MainWindow;
           
        }

        public static MessagePoolWindow Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new MessagePoolWindow();
                  
                }
                return _Instance;
            }
        }
        /// <summary>
        /// The window is never actually closed; hiding happens only at the end of the collapse
        /// animation.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// 展开收起消息盒
        /// </summary>
        public void ExpandMessageOrClose(bool IsExpand)
        {
            var EndY =SystemParameters.WorkArea.BottomRight.Y;
            var EndX = SystemParameters.WorkArea.BottomRight.X;
            // These guards skip the animation when the popup is already open or already hidden.
            if (IsExpand && this.Visibility != Visibility.Visible)
            {
                // Example: with a work-area bottom of 1040 and a Height of 200, the popup starts
                // at Top 1025 and slides to 825; Left leaves a 5-pixel gap from the right edge.
                Top = EndY - 15;
                Left = EndX - (this.Width + 5);
                this.Show();
                StartAnimation(Top, EndY - (this.Height + 15), false);
            }
            else if (!IsExpand && this.Visibility == Visibility.Visible)
            {
                // Slides from the current Top down to the bottom edge of the work area.
                StartAnimation(Top, EndY, true);
            }
        }

        private void StartAnimation(double StartPoint, double EndPoint, bool IsClose)
        {
            //Top
            var animation = new DoubleAnimation();
            animation.From = StartPoint;
            animation.To = EndPoint;
            animation.Duration = TimeSpan.FromSeconds(0.5);
            //动画播放完是否返回原位
            animation.FillBehavior = FillBehavior.Stop;

            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Window.TopProperty));
            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            // The window is hidden only for a collapse, after the slide has finished.
            storyboard.Completed += delegate(object sender, EventArgs e)
            {
                if (IsClose)
                {
                    this.Visibility = Visibility.Hidden;
                }
            };

            storyboard.Begin();
        }
    }
}
