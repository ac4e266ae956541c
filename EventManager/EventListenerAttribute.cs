using System;

namespace EventManager
{
    /// <summary>
    /// Marks a method, public or private, taking the message as its one argument, that receives the
    /// messages of the given topics posted in the given context.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class EventListenerAttribute : Attribute
    {
        public string Context { get; private set; }
        public string[] Topics { get; private set; }

        public EventListenerAttribute(string context, params string[] topics)
        {
            Context = context;
            Topics = topics;
        }
    }
}
