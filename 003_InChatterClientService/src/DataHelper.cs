/*
 * Persists chat messages to the local object database at ChatMsgCenter's DbUrl and reports any
 * failure as false. Each method opens the database, does one store, update or delete, and disposes
 * it. All of this runs inside a lock on the interned path string, so calls for the same path run
 * one at a time. Update and Delete find the stored message by its ID, and ReadMsg goes through
 * Update.
 */
using System;
using System.Linq;
using InChatter.Client.Service.ChatServer;
using NDatabase;

namespace InChatter.Client.Service
{
    public class DataHelper
    {
        public static bool Save(InChatterMessage message)
        {
            try
            {
                // Interning makes equal path strings the same object, so every caller locking this
                // path shares one monitor even if the string was built separately.
                lock (string.Intern(ChatMsgCenter.Instance.DbUrl))
                {
                    using (var odb = OdbFactory.Open(ChatMsgCenter.Instance.DbUrl))
                    {
                        odb.Store(message);
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool Save(System.Collections.Generic.IEnumerable<InChatterMessage> msgList)
        {
            try
            {
                lock (string.Intern(ChatMsgCenter.Instance.DbUrl))
                {
                    using (var odb = OdbFactory.Open(ChatMsgCenter.Instance.DbUrl))
                    {
                        // All items are stored through one open database instead of reopening it
                        // for each message.
                        foreach (InChatterMessage item in msgList)
                        {
                            odb.Store(item);
                        }
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool Update(InChatterMessage message)
        {
            try
            {
                lock (string.Intern(ChatMsgCenter.Instance.DbUrl))
                {
                    using (var odb = OdbFactory.Open(ChatMsgCenter.Instance.DbUrl))
                    {
                        // Single throws when no stored message, or more than one, has this ID, and
                        // the catch then returns false.
                        var queryMsg = odb.AsQueryable<InChatterMessage>().Single(item => item.ID == message.ID);
                        // Only the read flag is carried over, so other changed fields on the
                        // argument are not saved.
                        queryMsg.IsRead = message.IsRead;

                        odb.Store(queryMsg);
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool Delete(string msgId)
        {
            try
            {
                lock (string.Intern(ChatMsgCenter.Instance.DbUrl))
                {
                    using (var odb = OdbFactory.Open(ChatMsgCenter.Instance.DbUrl))
                    {
                        var queryMsg = odb.AsQueryable<InChatterMessage>().Single(item => item.ID == msgId);
                        odb.Delete(queryMsg);
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void ReadMsg(InChatterMessage msg)
        {
            // The bool result is dropped, so callers cannot tell that an update failed.
            DataHelper.Update(msg);
        }
    }
}
