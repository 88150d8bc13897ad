/*
 * Sends user messages to subscribers of the Prism OnMsgEvent: single messages, batches wrapped in
 * MessageBatchInfo, or a clear request. The service keeps the last published MsgInfo, and each
 * constructor stores itself as the static instance returned by GetInstance.
 */
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Events;
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using System.Windows;

namespace CyneTra.Application
{
    public sealed class MessageBatchInfo : MsgInfo
    {
        public MessageBatchInfo(IReadOnlyList<MsgInfo>? messages)
        {
            // A null list becomes an empty array, so Messages is never null.
            Messages = messages ?? Array.Empty<MsgInfo>();
        }

        public IReadOnlyList<MsgInfo> Messages { get; }
    }

    public class MessageService : BaseService, IMessageService
    {
        public MsgInfo MsgInfo { set; get; }
        private IEventAggregator? m_pEventAggregator;
        private static MessageService? m_pService = null;

        public static MessageService? GetInstance()
        {
            return m_pService;
        }

        public void Show(string message, MessageCategory category = MessageCategory.Error, object? data = null)
        {
            // This overload mutates the shared MsgInfo object and publishes that same reference. A
            // subscriber that kept an earlier message therefore sees its fields change on the next
            // call.
            var pMsgInfo = MsgInfo;
            pMsgInfo.Description = message;
            pMsgInfo.Category = category;
            pMsgInfo.Data = data;
            pMsgInfo.IsValidation = false;
            OnMsgEvent eventRequest =
                m_pEventAggregator.GetEvent<OnMsgEvent>();
            eventRequest.Publish(pMsgInfo);
        }

        public void Show(MsgInfo pMsgInfo)
        {
            MsgInfo = pMsgInfo;
            OnMsgEvent eventRequest =
                m_pEventAggregator.GetEvent<OnMsgEvent>();
            eventRequest.Publish(pMsgInfo);
        }

        public void Show(IReadOnlyList<MsgInfo>? messages)
        {
            // Null or empty input publishes nothing, and a batch never changes the stored MsgInfo.
            if (messages == null || messages.Count < 1) return;

            OnMsgEvent eventRequest =
                m_pEventAggregator.GetEvent<OnMsgEvent>();
            eventRequest.Publish(new MessageBatchInfo(messages));
        }

        public void ClearMessage()
        {
            // A new MsgInfo is used, so clearing does not reset the stored MsgInfo.
            var pMsgInfo = new MsgInfo();
            pMsgInfo.ClearMessage = true;
            OnMsgEvent eventRequest =
                m_pEventAggregator.GetEvent<OnMsgEvent>();
            eventRequest.Publish(pMsgInfo);
        }

        public MessageService(IEventAggregator eventAggregator)
        {
            MsgInfo = new MsgInfo();

            m_pEventAggregator = eventAggregator;
            m_pService = this;
        }

        public MessageService()
        {
            MsgInfo = new MsgInfo();
            m_pService = this;
        }
    }
}
