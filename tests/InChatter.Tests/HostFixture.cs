using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.ServiceModel;
using InChatter.Service;
using InChatter.Service.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InChatter.Tests
{
    /// <summary>
    /// The 001 console host, run as a child process for each test of a class that derives from
    /// it: under Mono the host serves ten sessions at most, and a session that ran Logout or was
    /// closed keeps its slot.
    /// </summary>
    public class HostFixture : IDisposable
    {
        public Process Host { get; private set; }

        public HostFixture()
        {
            Host = Start();
        }

        public static Process Start()
        {
            var info = new ProcessStartInfo("mono", "InChatterServiceHost.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            var host = Process.Start(info);
            string line;
            while ((line = host.StandardOutput.ReadLine()) != null && line != "Service Opened!")
            {
            }
            Assert.Equal("Service Opened!", line);
            return host;
        }

        public virtual void Dispose()
        {
            // A host whose clients are still connected waits for them at exit: it gets a second.
            Host.StandardInput.WriteLine("exit");
            if (!Host.WaitForExit(1000))
                Host.Kill();
            Host.WaitForExit();
        }
    }

    /// <summary>
    /// A client built from the service's own contract that records what it receives.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class Peer : IChatCallback, IDisposable
    {
        public static readonly TimeSpan Quiet = TimeSpan.FromSeconds(1);
        private readonly BlockingCollection<InChatterMessage> received = new BlockingCollection<InChatterMessage>();
        private readonly DuplexChannelFactory<IChat> factory;
        public IChat Chat { get; private set; }
        public string Id { get; private set; }

        public Peer(string id)
        {
            Id = id;
            factory = new DuplexChannelFactory<IChat>(new InstanceContext(this), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:1121/InChatter");
            Chat = factory.CreateChannel();
            // Opened at once: Mono's host reads the sessions' first bytes in the order that
            // their connections came, so a channel opened out of turn waits forever.
            ((IClientChannel)Chat).Open();
        }

        public bool Login()
        {
            return Chat.Login(Id);
        }

        public void Send(string type, string receiverId, string content)
        {
            Chat.SendMsg(new InChatterMessage { ID = Guid.NewGuid().ToString(), SenderID = Id, ReceiverID = receiverId, Type = type, Content = content, SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
        }

        public void ReceiveMsg(InChatterMessage message)
        {
            received.Add(message);
        }

        /// <summary>
        /// The next message received within the time, or null.
        /// </summary>
        public InChatterMessage Next(TimeSpan? within = null)
        {
            InChatterMessage message;
            return received.TryTake(out message, within ?? TimeSpan.FromSeconds(10)) ? message : null;
        }

        public void Dispose()
        {
            factory.Abort();
        }
    }
}
