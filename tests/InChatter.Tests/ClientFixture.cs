using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using InChatter.Client.Service;
using InChatter.Client.Service.ChatServer;

namespace InChatter.Tests
{
    /// <summary>
    /// A fresh host and a fresh client library for each test: the library keeps one service
    /// client per process, so its singletons are made anew here.
    /// </summary>
    public class ClientFixture : HostFixture
    {
        private readonly BlockingCollection<InChatterMessage> received = new BlockingCollection<InChatterMessage>();

        public ClientFixture()
        {
            // Mono's test domain has no trailing separator in BaseDirectory, where the library
            // looks for its sounds.
            string sounds = AppDomain.CurrentDomain.BaseDirectory + "Sounds";
            if (!Directory.Exists(sounds))
            {
                Directory.CreateDirectory(sounds);
                foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sounds")))
                    File.Copy(file, Path.Combine(sounds, Path.GetFileName(file)));
            }
            typeof(ChatMsgCenter).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Lazy<ChatMsgCenter>());
            typeof(ClientContext).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ClientContext());
            MessageConfig.Instance = null;
            ClientContext.AllClients.Clear();
            ChatMsgCenter.Instance.MessageReceived += received.Add;
        }

        /// <summary>
        /// Logs in through ClientContext.Current, as the message control does, with an empty
        /// local store.
        /// </summary>
        public void Login(string id)
        {
            File.Delete(Path.Combine("Messages", id + ".db"));
            ClientContext.Current = new ClientContext(id, id);
        }

        public InChatterMessage Next(TimeSpan? within = null)
        {
            InChatterMessage message;
            return received.TryTake(out message, within ?? TimeSpan.FromSeconds(10)) ? message : null;
        }
    }
}
