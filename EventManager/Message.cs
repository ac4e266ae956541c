using System;

namespace EventManager
{
    /// <summary>
    /// A message posted to ComunicationEventManager under a topic; a joinable message still waiting
    /// in the queue may absorb a later one through Join.
    /// </summary>
    public abstract class Message : ICloneable
    {
        public string Topic { get; protected set; }

        protected Message(string topic)
        {
            Topic = topic;
        }

        public abstract bool IsJoinable();
        public abstract bool CanJoin(Message newMessage);
        public abstract void Join(Message newMessage);
        public abstract object Clone();
    }
}
