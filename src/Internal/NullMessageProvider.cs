/*
 * Serves as a message provider with no content: event handlers are dropped, both counts report
 * zero, and AllMessages returns the empty list created in the constructor.
 */
using torneTec.FlexRayMM.MessageManager.Interfaces;
using System.Collections.Generic;

namespace torneTec.FlexRayMM.ReportGenerator.Internal
{
    internal class NullMessageProvider : IMessageManagerMessageProvider
    {
        private IList<IMessage> messages;

        public NullMessageProvider()
        {
            this.messages = new List<IMessage>();
        }

        #region IMessageManagerMessageProvider Members

        public event NewMessageReceived NewMessageReceived
        {
            // Empty accessors discard subscriptions, so the event is never raised.
            add { }
            remove { }
        }

        public ICollection<IMessage> AllMessages { get { return this.messages; } }

        public int GetMessagePriorityCount(MessagePriority Priority)
        {
            return 0;
        }

        public int MessageCount { get { return 0; } }

        #endregion
    }
}
