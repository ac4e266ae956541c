/*
 * Event arguments holding a list of frames of one type, built either from any sequence of frames
 * or from the frames of a frame message.
 */
using System;
using System.Collections.Generic;
using AccesstoolLite.Communication.Messages;
using SerialPort;

namespace AccesstoolLite.Communication.EventArgs
{
    public class FrameEventArgs<T> : System.EventArgs
        where T : Frame
    {
        #region Properties

        public List<T> Frames { get; private set; }

        #endregion

        #region Constructor

        public FrameEventArgs(IEnumerable<T> frameList)
        {
            // A new list is built, so later changes to the source sequence do not alter the
            // event's frames.
            Frames = new List<T>(frameList);
        }

        public FrameEventArgs(FrameMessage<T> frameMessage)
        {
            Frames = new List<T>(frameMessage.Frames);
        }

        #endregion
    }
}
