/*
 * Carries an exception raised during communication together with the Port it came from, both set
 * by the constructor.
 */
using System;
using SerialPort;

namespace AccesstoolLite.Communication.EventArgs
{
    public class CommunicationExceptionEventArgs : System.EventArgs
    {
        public Exception Exception { get; set; }
        public Port Port { get; set; }

        public CommunicationExceptionEventArgs(Exception exception, Port port)
        {
            Exception = exception;
            Port = port;
        }
    }
}
