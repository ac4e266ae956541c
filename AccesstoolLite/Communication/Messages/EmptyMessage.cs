namespace AccesstoolLite.Communication.Messages
{
    /// <summary>
    /// A message that carries only its topic; it is not joinable.
    /// </summary>
    public class EmptyMessage : EventManager.Message
    {
        public EmptyMessage(string topic)
            : base(topic)
        {
        }

        public override bool IsJoinable()
        {
            return false;
        }

        public override bool CanJoin(EventManager.Message newMessage)
        {
            return false;
        }

        public override void Join(EventManager.Message newMessage)
        {
        }

        public override object Clone()
        {
            return new EmptyMessage(Topic);
        }
    }
}
