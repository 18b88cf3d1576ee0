// Stand-in for the host's message manager: the message types that the generators send and read, and
// a manager that keeps every message sent to it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.FlexRayMM.MessageManager.Interfaces
{
    #region Message types

    public enum MessagePriority
    {
        Normal,
        Low,
        LowImportant,
        Warning,
        ERROR,
        CUSTOMER_INFO
    }

    /// <summary>
    /// How a part of the tool sends a message to the message manager.
    /// </summary>
    public delegate void SendMessage(int id, MessagePriority priority, object source, object[] parameters);

    public delegate void NewMessageReceived(IMessage message);

    public interface IMessage
    {
        int MessageID { get; }
        MessagePriority Priority { get; }
        DateTime SendingTime { get; }
        object SourceModul { get; }
        string MessageText { get; }
        object[] Parameters { get; }
    }

    public interface IMessageManagerMessageProvider
    {
        event NewMessageReceived NewMessageReceived;
        ICollection<IMessage> AllMessages { get; }
        int GetMessagePriorityCount(MessagePriority Priority);
        int MessageCount { get; }
    }

    #endregion

    #region Message manager

    /// <summary>
    /// One message as the manager keeps it.
    /// </summary>
    public class Message : IMessage
    {
        public Message(int id, MessagePriority priority, object source, object[] parameters)
        {
            this.MessageID = id;
            this.Priority = priority;
            this.SourceModul = source;
            this.Parameters = parameters ?? new object[0];
            this.SendingTime = DateTime.Now;
            this.MessageText = "Message " + id + (this.Parameters.Length > 0 ? ": " + string.Join(", ", this.Parameters) : string.Empty);
        }

        public int MessageID { get; private set; }
        public MessagePriority Priority { get; private set; }
        public DateTime SendingTime { get; private set; }
        public object SourceModul { get; private set; }
        public string MessageText { get; private set; }
        public object[] Parameters { get; private set; }
    }

    /// <summary>
    /// Keeps every message sent through SendMessage, in the order sent, and tells the subscribers of
    /// each new one.
    /// </summary>
    public class MessageManager : IMessageManagerMessageProvider
    {
        private readonly List<IMessage> m_Messages = new List<IMessage>();

        public event NewMessageReceived NewMessageReceived;

        public void SendMessage(int id, MessagePriority priority, object source, object[] parameters)
        {
            IMessage message = new Message(id, priority, source, parameters);
            this.m_Messages.Add(message);
            if (this.NewMessageReceived != null)
            {
                this.NewMessageReceived(message);
            }
        }

        public ICollection<IMessage> AllMessages
        {
            get { return this.m_Messages; }
        }

        public int GetMessagePriorityCount(MessagePriority Priority)
        {
            return this.m_Messages.Count(message => message.Priority == Priority);
        }

        public int MessageCount
        {
            get { return this.m_Messages.Count; }
        }
    }

    #endregion
}
