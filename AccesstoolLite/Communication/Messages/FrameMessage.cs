/*
 * Message carrying a list of frames of type T that can merge with others. A FrameMessage<T> with
 * the same topic joins by appending its frames, and Clone copies the list but shares the frame
 * objects.
 */
using System.Collections.Generic;
using EventManager;
using SerialPort;

namespace AccesstoolLite.Communication.Messages
{
    public class FrameMessage<T>: Message where T:Frame
    {
        public List<T> Frames { get; private set; }

        public FrameMessage(string topic, T frame) : 
            base(topic)
        {
            Frames = new List<T> { frame };
        }

        public FrameMessage(string topic, IEnumerable<T> frameList)
            : base(topic)
        {
            Frames = new List<T>(frameList);
        }

        public override bool IsJoinable()
        {
            return true;
        }

        public override bool CanJoin(Message newMessage)
        {
            // A message of another type, or of a FrameMessage with a different T, fails the cast
            // and cannot join.
            var frameMessage = newMessage as FrameMessage<T>;
            return (frameMessage != null && Topic.Equals(newMessage.Topic));
        }

        public override void Join(Message newMessage)
        {
            Frames.AddRange(((FrameMessage<T>)newMessage).Frames);
        }

        public override object Clone()
        {
            return new FrameMessage<T>(Topic, Frames);
        }
    }
}
