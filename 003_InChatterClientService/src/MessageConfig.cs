/*
 * Keeps one message-sending setting as a lazily loaded singleton backed by the same database as
 * the chat messages. The first read of Instance loads the last stored config, or falls back to a
 * fresh one whose SendMode is null. SaveConfig writes the current Instance's SendMode back to that
 * database.
 */
using System.Linq;
using NDatabase;

namespace InChatter.Client.Service
{
    public class MessageConfig
    {
        private static MessageConfig _Instance;

        public static MessageConfig Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = ReadConfig();
                    // A default is cached when nothing is stored or DbUrl is still null, and it is
                    // not reloaded afterwards unless Instance is set.
                    if (_Instance == null) { _Instance = new MessageConfig(); }
                }
                return _Instance;
            }
            set
            {
                _Instance = value;
            }
        }

        private MessageConfig()
        {
        }

        public string SendMode{get;set;}


        public static void SaveConfig()
        {
            using (var odb = OdbFactory.Open(ChatMsgCenter.Instance.DbUrl))
            {
                var list = odb.QueryAndExecute<MessageConfig>().ToList();
                if (list.Count == 0)
                {
                    odb.Store<MessageConfig>(Instance);
                }
                else
                {
                    // If several configs were stored, the last one in the query result is updated,
                    // so repeated saves keep writing to that one record.
                    var config = list.Last();
                    config.SendMode = Instance.SendMode;
                    odb.Store<MessageConfig>(config);
                }
            }
        }

        private static MessageConfig ReadConfig()
        {
            if (ChatMsgCenter.Instance.DbUrl == null) { return null; }
            using (var odb = OdbFactory.Open(ChatMsgCenter.Instance.DbUrl))
            {
                var list = odb.QueryAndExecute<MessageConfig>().ToList();
                if (list.Count == 0)
                {
                    return null;
                }
                else
                {
                    return list.Last();
                }
            }
        }
    }
}
