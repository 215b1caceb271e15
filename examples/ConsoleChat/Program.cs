/*
 * Console chat client. Each argument is registered as a client, and making the first one current
 * logs it in. It then fetches online clients, unread local messages and messages left while
 * offline, sends typed lines until "exit" or end of input, and finally logs out. Every received
 * message is printed, marked read and passed to DataHelper.ReadMsg.
 */
using System;
using InChatter.Client.Service;
using InChatter.Client.Service.ChatServer;

namespace InChatter.Examples.ConsoleChat
{
    /// <summary>
    /// The client library's example: ConsoleChat.exe myId otherId... logs in as myId, prints what
    /// arrives, sends a typed "receiverId text" line, shows the read history for "history" and
    /// logs out on "exit".
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // At least one id is needed, because AllClients[0] is read below; each id serves as
            // both id and display name.
            foreach (string id in args)
            {
                ClientContext.AllClients.Add(new ClientContext(id, id));
            }
            // The handler is attached before login, so the unread and left messages raised below
            // through MessageReceived are printed as well.
            ChatMsgCenter.Instance.MessageReceived += message =>
            {
                Print(message);
                message.IsRead = true;
                DataHelper.ReadMsg(message);
            };

            // Setting Current performs the login; a refused login leaves IsOnline false.
            ClientContext.Current = ClientContext.AllClients[0];
            if (!ClientContext.Current.IsOnline)
            {
                Console.WriteLine("Login failed.");
                return;
            }

            // What the message control does once it is loaded.
            string online = ChatMsgCenter.Instance.GetOnlineClient();
            ChatMsgCenter.Instance.OnClientLogin(online);
            Console.WriteLine("Online: " + online);
            if (string.IsNullOrEmpty(online))
            {
                // An empty list means no one else is online, so this client sends its client list
                // to the service.
                ChatMsgCenter.Instance.SynchronousAllClients();
            }
            ChatMsgCenter.Instance.GetLocalUnReadMsg();
            ChatMsgCenter.Instance.ReceiveLeaveMsg();

            string line;
            while ((line = Console.ReadLine()) != null && line != "exit")
            {
                if (line == "history")
                {
                    ChatMsgCenter.Instance.ReadAllMessage().ForEach(Print);
                    continue;
                }
                // The line is split at the first space only. "bob hi there" gives receiver "bob"
                // and content "hi there"; a line without a space is skipped.
                string[] parts = line.Split(new[] { ' ' }, 2);
                if (parts.Length < 2)
                    continue;
                ChatMsgCenter.Instance.SendMsg(new InChatterMessage
                {
                    ID = Guid.NewGuid().ToString(),
                    SenderID = ClientContext.Current.ClientId,
                    ReceiverID = parts[0],
                    Type = "msg",
                    Content = parts[1],
                    SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    IsRead = true
                });
            }
            // This runs on "exit" or at end of input.
            ChatMsgCenter.Instance.Logout();
        }

        static void Print(InChatterMessage message)
        {
            Console.WriteLine("{0} {1} {2} -> {3}: {4}", message.SendTime, message.Type, message.SenderID, message.ReceiverID, message.Content);
        }
    }
}
