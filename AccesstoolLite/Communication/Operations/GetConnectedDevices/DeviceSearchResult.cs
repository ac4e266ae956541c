/*
 * Records, for one port, two flags that start false and are set later by the caller: whether an
 * answer arrived and whether a device is in the port.
 */
namespace AccesstoolLite.Communication.Operations.GetConnectedDevices
{
    public class DeviceSearchResult
    {
        #region Properties

        public AccesstoolPort Port { get; private set; }
        public bool AnswerArrived { get; set; }
        public bool DeviceInPort { get; set; }

        #endregion

        #region Constructor

        public DeviceSearchResult(AccesstoolPort port)
        {
            Port = port;
            AnswerArrived = false;
            DeviceInPort = false;
        }

        #endregion
    }
}
