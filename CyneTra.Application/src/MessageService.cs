/*
 * Publishes user messages on the Prism OnMsgEvent. Subscribers receive a single MsgInfo, a
 * MessageBatchInfo wrapping several messages, or a MsgInfo with ClearMessage set. Both
 * constructors register themselves as the static instance that GetInstance returns.
 */
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Events;
using CyneTra.Core.Info;
using Prism.Events;
using System;
using System.Collections.Generic;

namespace CyneTra.Application
{
    public sealed class MessageBatchInfo : MsgInfo
    {
        public MessageBatchInfo(IReadOnlyList<MsgInfo> messages)
        {
            // A null list becomes an empty array, so subscribers can iterate Messages without a
            // null check.
            Messages = messages ?? Array.Empty<MsgInfo>();
        }

        public IReadOnlyList<MsgInfo> Messages { get; }
    }

    public class MessageService : BaseService, IMessageService
    {
        IEventAggregator m_pEventAggregator;
        public MsgInfo MsgInfo { get; set; }

        static MessageService m_pService;
        public static MessageService GetInstance() { return m_pService; }

        public void Show(string message, MessageCategory category = MessageCategory.Information, object data = null)
        {

            // The stored MsgInfo object is reused and its fields overwritten, so a subscriber
            // still holding an earlier published reference sees it change.
            var pMsgInfo = this.MsgInfo;
            pMsgInfo.Description = message;
            pMsgInfo.Category = category;
            pMsgInfo.Data = data;
            pMsgInfo.IsValidation = false;

            var evt = m_pEventAggregator.GetEvent<OnMsgEvent>();
            evt.Publish(pMsgInfo);
        }

        /// <summary>
        /// Replaces the stored MsgInfo, so a later text-only Show call overwrites this caller's
        /// object in place.
        /// </summary>
        public void Show(MsgInfo pMsgInfo)
        {
            MsgInfo = pMsgInfo;
            var evt = m_pEventAggregator.GetEvent<OnMsgEvent>();
            evt.Publish(pMsgInfo);
        }

        public void Show(IReadOnlyList<MsgInfo> messages)
        {
            // Nothing is published for a null or empty batch.
            if (messages == null || messages.Count < 1)
            {
                return;
            }

            var evt = m_pEventAggregator.GetEvent<OnMsgEvent>();
            evt.Publish(new MessageBatchInfo(messages));
        }

        public void ClearMessage()
        {
            // A fresh object is used, so the stored MsgInfo keeps its last text and category.
            var pMsgInfo = new MsgInfo
            {
                ClearMessage = true
            };

            var evt = m_pEventAggregator.GetEvent<OnMsgEvent>();
            evt.Publish(pMsgInfo);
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
