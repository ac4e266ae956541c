using System;
using SerialPort;

namespace AccesstoolLite.Communication.Messages
{
    /// <summary>
    /// Carries the serial port the failure belongs to along with the exception, so subscribers can
    /// tell which port reported it.
    /// </summary>
    public class CommunicationExceptionMessage : EventManager.ExceptionMessage
    {
        public CommunicationExceptionMessage(string topic, Exception exception, Port port)
            : base(topic, exception)
        {
            this.Port = port;   
        }

        public Port Port { get; set; }

        // Not joinable, this message won't be aggregated
        public override bool IsJoinable()
        {
            return false;
        }

        // Not joinable, this message won't be aggregated
        public override bool CanJoin(EventManager.Message newMessage)
        {
            return false;
        }

        // Not joinable, this message won't be aggregated
        public override void Join(EventManager.Message newMessage)
        {}

        public override object Clone()
        {
            // The copy is a new message but holds the same exception and port references as the
            // original.
            return new CommunicationExceptionMessage(this.Topic, this.Exception, this.Port);
        }
    }
}
