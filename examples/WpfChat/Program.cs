using System;
using System.Linq;
using System.Windows;
using InChatter.Client.Service;
using InChatter.Client.WPFClient.View;

namespace InChatter.Examples.WpfChat
{
    /// <summary>
    /// The control library's example: WpfChat.exe myId otherId... shows a window that hosts the
    /// message control, logged in as myId, with all the ids as its clients.
    /// </summary>
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var control = new MessageControl();
            control.ClientsSource = args.Select(id => new ClientContext(id, id)).ToList();
            control.LoginId = args[0];
            new Application().Run(new Window { Title = "InChatter " + args[0], Content = control, Width = 200, Height = 120 });
        }
    }
}
