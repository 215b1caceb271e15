/*
 * Tests the chat service through Peer connections to the host from HostFixture. Each test uses ids
 * with its own prefix, so sessions from other tests do not interfere. Every login is announced to
 * clients already online, so tests drain those logon messages with Next() before the step under
 * test. A null from Next(Peer.Quiet) is taken to mean that nothing arrived.
 */
using System.Linq;
using InChatter.Service.Data;
using Xunit;

namespace InChatter.Tests
{
    public class ChatServiceTests : HostFixture
    {
        [Fact]
        public void LoginAnnouncesTheNewcomerToTheOthersAndRefusesAnIdThatIsOnline()
        {
            using (var a = new Peer("login-a"))
            using (var b = new Peer("login-b"))
            using (var copy = new Peer("login-a"))
            {
                Assert.True(a.Login());
                Assert.True(b.Login());
                // Only a, which was online first, hears of b's login.
                InChatterMessage logon = a.Next();
                Assert.Equal("logon", logon.Type);
                Assert.Equal("login-b", logon.SenderID);
                // A second login with an id that is already online returns false, and the next
                // line shows that b hears nothing of it.
                Assert.False(copy.Login());
                Assert.Null(b.Next(Peer.Quiet));
            }
        }

        [Fact]
        public void GetOnlineClientListsTheOthersButNeverTheCaller()
        {
            using (var a = new Peer("online-a"))
            using (var b = new Peer("online-b"))
            using (var c = new Peer("online-c"))
            {
                a.Login();
                // A caller alone online gets an empty string, not null.
                Assert.Equal("", a.Chat.GetOnlineClient());
                b.Login();
                c.Login();
                // The ids are comma-separated in no fixed order, so they are sorted before
                // comparison.
                Assert.Equal(new[] { "online-b", "online-c" }, a.Chat.GetOnlineClient().Split(',').OrderBy(id => id));
                Assert.Equal(new[] { "online-a", "online-c" }, b.Chat.GetOnlineClient().Split(',').OrderBy(id => id));
            }
        }

        [Fact]
        public void MsgReachesOnlyItsReceiverAndOnlyUnderTheSendersOwnId()
        {
            using (var a = new Peer("msg-a"))
            using (var b = new Peer("msg-b"))
            using (var c = new Peer("msg-c"))
            {
                c.Login();
                b.Login();
                a.Login();
                // c logged in first, so it receives the logons of b and a, and b receives a's;
                // draining these makes b's next message the chat message.
                c.Next();
                c.Next();
                b.Next();
                a.Send("msg", "msg-b", "hello");
                InChatterMessage message = b.Next();
                Assert.Equal("msg", message.Type);
                Assert.Equal("hello", message.Content);
                Assert.Equal("msg-a", message.SenderID);

                // c claims to be msg-a in the message, and the test expects the service to drop it
                // without delivering it to anyone and without replying to c.
                c.Chat.SendMsg(new InChatterMessage { SenderID = "msg-a", ReceiverID = "msg-b", Type = "msg", Content = "forged" });
                Assert.Null(b.Next(Peer.Quiet));
                Assert.Null(a.Next(Peer.Quiet));
                Assert.Null(c.Next(Peer.Quiet));
            }
        }

        [Fact]
        public void MsgToAnIdThatIsNotOnlineMakesEveryoneGetItsLogoff()
        {
            using (var a = new Peer("gone-a"))
            using (var b = new Peer("gone-b"))
            {
                a.Login();
                b.Login();
                a.Next();
                // The receiver is not online, so every online client, the sender included, is
                // expected to get a logoff carrying that id.
                a.Send("msg", "gone-nobody", "anyone?");
                foreach (var peer in new[] { a, b })
                {
                    InChatterMessage logoff = peer.Next();
                    Assert.Equal("logoff", logoff.Type);
                    Assert.Equal("gone-nobody", logoff.SenderID);
                }
            }
        }

        [Fact]
        public void NoticeReachesEveryOnlineClientTheSenderToo()
        {
            using (var a = new Peer("notice-a"))
            using (var b = new Peer("notice-b"))
            {
                a.Login();
                b.Login();
                a.Next();
                // A notice has no receiver and goes to every online client, the sender included.
                a.Send("notice", null, "to all");
                Assert.Equal("to all", a.Next().Content);
                Assert.Equal("to all", b.Next().Content);
            }
        }

        [Fact]
        public void LogoutTellsTheOthersAndFreesTheId()
        {
            using (var a = new Peer("logout-a"))
            using (var b = new Peer("logout-b"))
            {
                a.Login();
                b.Login();
                a.Next();
                b.Chat.Logout("logout-b");
                InChatterMessage logoff = a.Next();
                Assert.Equal("logoff", logoff.Type);
                Assert.Equal("logout-b", logoff.SenderID);
                // After Logout the id is free again, so a new login with it succeeds.
                using (var again = new Peer("logout-b"))
                {
                    Assert.True(again.Login());
                }
            }
        }

        [Fact]
        public void MsgToAKnownClientThatIsOfflineIsKeptUntilItAsksOnce()
        {
            using (var alice = new Peer("alice"))
            {
                alice.Login();
                // The JSON object maps ids to names and makes bob a known client. A message to
                // offline bob is kept, while one to the unknown carol is not.
                alice.Chat.SynchronousAllClients("{\"alice\":\"Alice\",\"bob\":\"Bob\"}");
                alice.Send("msg", "bob", "while you were away");
                alice.Send("msg", "carol", "not kept");
                using (var bob = new Peer("bob"))
                using (var carol = new Peer("carol"))
                {
                    bob.Login();
                    bob.Chat.ReceiveLeaveMsg();
                    InChatterMessage kept = bob.Next();
                    Assert.Equal("while you were away", kept.Content);
                    Assert.Equal("alice", kept.SenderID);
                    // A kept message is delivered only once: the second request yields nothing.
                    bob.Chat.ReceiveLeaveMsg();
                    Assert.Null(bob.Next(Peer.Quiet));

                    carol.Login();
                    carol.Chat.ReceiveLeaveMsg();
                    Assert.Null(carol.Next(Peer.Quiet));
                }
            }
        }
    }
}
