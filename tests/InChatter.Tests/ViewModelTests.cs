/*
 * Drives the WPF client's view models against a live host, with a contract-level Peer, "vm-peer",
 * on the other side. The peer logs in before the fixture logs the client in as "vm-me", so the
 * peer's first received message is the logon notice for "vm-me". Each test sends through the peer
 * or a command, then polls view-model state with Wait for up to about ten seconds.
 */
using System.Linq;
using InChatter.Client.Service;
using InChatter.Client.WPFClient.ViewModel;
using Xunit;

namespace InChatter.Tests
{
    /// <summary>
    /// The control library's view models, made as the views make them once the control is loaded.
    /// </summary>
    public class ViewModelTests : ClientFixture
    {
        private readonly Peer peer;
        private readonly ClientContext peerContext = new ClientContext("vm-peer", "Peer");
        private MessageControlViewModel control;
        private MessagePoolWindowViewModel pool;
        private MainWindowViewModel main;
        private int chatRequests;

        public ViewModelTests()
        {
            peer = new Peer("vm-peer");
            peer.Login();
            ClientContext.AllClients.Add(new ClientContext("vm-me", "Me"));
            ClientContext.AllClients.Add(peerContext);
            Login("vm-me");
            control = new MessageControlViewModel();
            pool = new MessagePoolWindowViewModel { MessageShowOrClose = show => { } };
            main = new MainWindowViewModel { RequestToChat = () => chatRequests++ };
            // The host's current online list is fed through the login handler, as the loaded views
            // do; the online-state test relies on this for peerContext to start out online.
            ChatMsgCenter.Instance.OnClientLogin(ChatMsgCenter.Instance.GetOnlineClient());
        }

        /// <summary>
        /// Only the peer's channel is aborted here; everything else is left to ClientFixture.
        /// </summary>
        public override void Dispose()
        {
            peer.Dispose();
            base.Dispose();
        }

        [Fact]
        public void SendMsgCommandSendsToTheOpenConversationAndShowsIt()
        {
            // No conversation is open yet, so this text must reach nobody: after the logon notice,
            // the peer gets only "hello".
            main.SendMsgCommand.Execute("nobody to send to\r\n");
            main.CurrentClient = peerContext;
            // A line that is blank apart from its line break is not sent and not shown.
            main.SendMsgCommand.Execute("\r\n");
            main.SendMsgCommand.Execute("hello\r\n");
            Assert.Equal("logon", peer.Next().Type);
            Assert.Equal("hello", peer.Next().Content);
            // One quiet second rules out a late copy of the blank or unaddressed sends.
            Assert.Null(peer.Next(Peer.Quiet));
            Assert.Equal(new[] { "hello" }, main.Messages.Select(m => m.Content));
        }

        [Fact]
        public void AWaitingMessageOpenedFromThePoolOpensItsConversationOnce()
        {
            peer.Send("msg", "vm-me", "read me");
            Assert.True(Wait(() => control.MessageCount == 1));
            // Opening the pooled message must switch the main window to its sender, show it,
            // request a chat exactly once, and empty both the count and the pool.
            pool.ExcuteLinkOrIgnoreMesssge.Execute(pool.Messages.Single());
            Assert.Equal("vm-peer", main.CurrentCategory.Id);
            Assert.Equal(new[] { "read me" }, main.Messages.Select(m => m.Content));
            Assert.Equal(1, chatRequests);
            Assert.Equal(0, control.MessageCount);
            Assert.Empty(pool.Messages);
        }

        [Fact]
        public void OpeningAConversationTakesItsMessagesFromThePoolAndLaterOnesAreReadDirectly()
        {
            peer.Send("msg", "vm-me", "first");
            Assert.True(Wait(() => pool.Messages.Count == 1));
            main.CurrentClient = peerContext;
            Assert.Empty(pool.Messages);
            Assert.Equal(0, control.MessageCount);
            Assert.Equal(new[] { "first" }, main.Messages.Select(m => m.Content));

            // With the conversation now open, a new message goes straight into main.Messages
            // marked read and never enters the pool.
            peer.Send("msg", "vm-me", "second");
            Assert.True(Wait(() => main.Messages.Count == 2));
            Assert.Empty(pool.Messages);
            Assert.True(main.Messages[1].IsRead);
        }

        [Fact]
        public void OnlineStateFollowsLoginLogonAndLogoff()
        {
            Assert.True(peerContext.IsOnline);
            // The logout goes through the raw channel, so the view model learns of it only from
            // the host's notice.
            peer.Chat.Logout("vm-peer");
            Assert.True(Wait(() => !peerContext.IsOnline));
            using (var again = new Peer("vm-peer"))
            {
                again.Login();
                Assert.True(Wait(() => peerContext.IsOnline));
            }
        }

        private static bool Wait(System.Func<bool> check)
        {
            // Up to 100 polls at 100 ms apart; the final check returns the state as it stands when
            // time runs out.
            for (int i = 0; i < 100 && !check(); i++)
                System.Threading.Thread.Sleep(100);
            return check();
        }
    }
}
