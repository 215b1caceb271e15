/*
 * Receives messages the server pushes through the chat callback contract and hands each one to the
 * OnMessgeReceived subscriber; with no subscriber the message is dropped.
 */
using System;
using InChatter.Client.Service.ChatServer;

namespace InChatter.Client.Service
{
    /// <summary>
    /// 聊天服务器回调接口
    /// </summary>
    public class ChatCallback : IChatCallback
    {
        public event Action<InChatterMessage> OnMessgeReceived;

        #region IChatCallback Members

        public void ReceiveMsg(InChatterMessage message)
        {
            if (OnMessgeReceived != null)
                OnMessgeReceived(message);
        }

        #endregion
    }
}
