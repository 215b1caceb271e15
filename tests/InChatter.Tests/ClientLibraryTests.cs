/*
 * Tests the client library through ClientFixture. Each test gets fresh singletons, Login(id) sets
 * ClientContext.Current on an empty local store, and Next() returns what MessageReceived raised.
 * Peers from HostFixture act as the other side. The tests cover login and logout through Current,
 * sending and storing, the local store's queries, saving the send mode, and messages left while
 * offline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InChatter.Client.Service;
using InChatter.Client.Service.ChatServer;
using NDatabase;
using Xunit;

namespace InChatter.Tests
{
    public class ClientLibraryTests : ClientFixture
    {
        private static InChatterMessage Message(string id, string sender, string receiver, string sendTime, bool isRead)
        {
            // The content is "text " plus the id, so tests can compare by ID or by content.
            return new InChatterMessage { ID = id, SenderID = sender, ReceiverID = receiver, Type = "msg", Content = "text " + id, SendTime = sendTime, IsRead = isRead };
        }

        [Fact]
        public void LoginThroughCurrentAndSwitchingClientsLogsTheFirstOut()
        {
            using (var peer = new Peer("lib-peer"))
            {
                peer.Login();
                ClientContext.Current = null;
                Login("lib-me");
                Assert.True(ClientContext.Current.IsOnline);
                // The store path is relative and built from the client id; the fixture's Login
                // deletes this same file.
                Assert.Equal("Messages\\lib-me.db", ChatMsgCenter.Instance.DbUrl);
                var logon = peer.Next();
                Assert.Equal("logon", logon.Type);
                Assert.Equal("lib-me", logon.SenderID);

                // Switching Current to another client logs the previous one out, and the peer
                // receives lib-me's logoff.
                ClientContext.Current = new ClientContext("lib-other", "Other");
                var logoff = peer.Next();
                Assert.Equal("logoff", logoff.Type);
                Assert.Equal("lib-me", logoff.SenderID);
            }
        }

        [Fact]
        public void SendMsgReachesThePeerAndKeepsTheSendersCopy()
        {
            using (var peer = new Peer("send-peer"))
            {
                peer.Login();
                Login("send-me");
                peer.Next();
                ChatMsgCenter.Instance.SendMsg(Message("s1", "send-me", "send-peer", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), true));
                Assert.Equal("text s1", peer.Next().Content);
                // The sender's own copy is stored and comes back as read history.
                Assert.Equal(new[] { "s1" }, ChatMsgCenter.Instance.ReadAllMessage().Select(m => m.ID));
            }
        }

        [Fact]
        public void ReceivedMessagesAreRaisedAndOnlyMsgAndNoticeAreStored()
        {
            using (var peer = new Peer("recv-peer"))
            {
                peer.Login();
                Login("recv-me");
                peer.Send("msg", "recv-me", "hi");
                InChatterMessage message = Next();
                Assert.Equal("hi", message.Content);

                using (var third = new Peer("recv-third"))
                {
                    third.Login();
                    // Logon and logoff messages are also raised through MessageReceived.
                    Assert.Equal("logon", Next().Type);
                    third.Chat.Logout("recv-third");
                    Assert.Equal("logoff", Next().Type);
                }

                var unread = new List<InChatterMessage>();
                ChatMsgCenter.Instance.MessageReceived += unread.Add;
                ChatMsgCenter.Instance.GetLocalUnReadMsg();
                // Only the "hi" message comes back as unread: logon and logoff were not stored,
                // and nothing marked "hi" read.
                Assert.Equal(new[] { message.ID }, unread.Select(m => m.ID));
            }
        }

        [Fact]
        public void TheLocalStoreReadsUpdatesDeletesAndForgetsOldReadMessages()
        {
            Login("store-me");
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The four messages are: one read two months back, one read now, one unread with a
            // far-future SendTime, and one unread now.
            DataHelper.Save(new[]
            {
                Message("old", "a", "store-me", DateTime.Now.AddMonths(-2).ToString("yyyy-MM-dd HH:mm:ss"), true),
                Message("read", "a", "store-me", now, true),
                Message("later", "a", "store-me", "2099-01-01 00:00:00", false),
                Message("earlier", "a", "store-me", now, false),
            });

            // Only recent read messages are returned, and "old" is left out. The second call gives
            // the same result, so reading history does not consume it.
            Assert.Equal(new[] { "read" }, ChatMsgCenter.Instance.ReadAllMessage().Select(m => m.ID));
            Assert.Equal(new[] { "read" }, ChatMsgCenter.Instance.ReadAllMessage().Select(m => m.ID));

            var unread = new List<InChatterMessage>();
            ChatMsgCenter.Instance.MessageReceived += unread.Add;
            ChatMsgCenter.Instance.GetLocalUnReadMsg();
            // Unread messages are raised in SendTime order, so "earlier" comes before the
            // far-future "later".
            Assert.Equal(new[] { "earlier", "later" }, unread.Select(m => m.ID));

            // Update and Delete find the message by ID alone and report whether it existed. After
            // "later" is marked read and "read" is deleted, the history holds only "later".
            Assert.True(DataHelper.Update(Message("later", null, null, null, true)));
            Assert.True(DataHelper.Delete("read"));
            Assert.Equal(new[] { "later" }, ChatMsgCenter.Instance.ReadAllMessage().Select(m => m.ID));
            Assert.False(DataHelper.Update(Message("nobody", null, null, null, true)));
            Assert.False(DataHelper.Delete("nobody"));
        }

        [Fact]
        public void SendModeIsSavedOnceAndReadBack()
        {
            Login("config-me");
            MessageConfig.Instance.SendMode = "Enter";
            MessageConfig.SaveConfig();
            MessageConfig.Instance.SendMode = "Ctrl+Enter";
            MessageConfig.SaveConfig();
            // Setting Instance to null makes the next access reload the config from the store, and
            // the single stored MessageConfig shows that the second save updated the first.
            MessageConfig.Instance = null;
            Assert.Equal("Ctrl+Enter", MessageConfig.Instance.SendMode);
            using (var odb = OdbFactory.Open(ChatMsgCenter.Instance.DbUrl))
            {
                Assert.Single(odb.QueryAndExecute<MessageConfig>());
            }
        }

        [Fact]
        public void AMessageSentWhileOfflineArrivesWithReceiveLeaveMsgAndIsStored()
        {
            using (var peer = new Peer("leave-peer"))
            {
                peer.Login();
                // The peer names leave-me as a known client, so a message to leave-me while it is
                // offline is kept.
                peer.Chat.SynchronousAllClients("{\"leave-peer\":\"Peer\",\"leave-me\":\"Me\"}");
                peer.Send("msg", "leave-me", "while you were away");
                // This drains the logoff for leave-me that the service sends because the receiver
                // was offline.
                peer.Next();
                Login("leave-me");
                ChatMsgCenter.Instance.ReceiveLeaveMsg();
                InChatterMessage kept = Next();
                Assert.Equal("while you were away", kept.Content);
                // Update returning true shows that the kept message was stored locally when it
                // arrived.
                Assert.True(DataHelper.Update(kept));
            }
        }
    }
}
