/*
 * Pairs a message topic with the serial port it concerns. It never joins with other messages, so
 * each one is delivered separately.
 */
using SerialPort;

namespace AccesstoolLite.Communication.Messages
{
    public class CommunicationMessage : EventManager.Message
    {
        public Port Port { get; set; }

        public CommunicationMessage(string topic, Port port)
            : base(topic)
        {
            this.Port = port;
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

        /// <summary>
        /// The clone gets the same Port reference, so the copy and the original share one port
        /// object.
        /// </summary>
        public override object Clone()
        {
            return new CommunicationMessage(Topic, Port);
        }
    }
}
