/*
 * Exercises OperationsServiceLayer against the fixture's two devices: discovery, event download,
 * and setting the password, clock and channels. It also checks the timeout of the port that never
 * answers. Each helper attaches handlers, starts the operation, waits for its end event and for
 * the running flag to clear, then detaches. The service and devices are shared between tests, so a
 * leftover handler or a running operation would leak into the next test. Tests that change the
 * device either restore it or compare against its live values, so test order does not matter.
 * AutomaticDevicesUpdateTests checks the update timer on a new service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using AccesstoolLite;
using AccesstoolLite.Communication;
using AccesstoolLite.Communication.EventArgs;
using AccesstoolLite.Communication.Operations.GetDeviceInfo;
using AccesstoolLite.Communication.Operations.GetEventos;
using AccesstoolLite.Services;
using EventManager;
using SerialPort;
using Xunit;

namespace Tests.Devices
{
    [Collection("Device")]
    public class OperationsServiceLayerTests
    {
        private readonly DeviceFixture _fixture;
        private OperationsServiceLayer Service { get { return _fixture.Service; } }

        public OperationsServiceLayerTests(DeviceFixture fixture)
        {
            _fixture = fixture;
        }

        private List<GetDeviceInfoReceiveFrame> Discover()
        {
            var detected = new List<GetDeviceInfoReceiveFrame>();
            var finished = new ManualResetEventSlim();
            // Frames come in batches through e.Frames, so they are accumulated under a lock.
            EventHandler<FrameEventArgs<GetDeviceInfoReceiveFrame>> onDetected = (s, e) => { lock (detected) { detected.AddRange(e.Frames); } };
            EventHandler onFinished = (s, e) => finished.Set();
            Service.GetConnectedDevicesOperationDetected += onDetected;
            Service.GetConnectedDevicesOperationFinished += onFinished;
            Service.GetConnectedDevices();
            Assert.True(finished.Wait(10000));
            // Waiting for the detection flag as well as the event keeps the next operation from
            // starting while detection is still marked running.
            SpinWait.SpinUntil(() => !Service.IsDeviceDetectionRunning, 5000);
            Service.GetConnectedDevicesOperationDetected -= onDetected;
            Service.GetConnectedDevicesOperationFinished -= onFinished;
            return detected;
        }

        /// <summary>The port as the view models find it: by the serial number, after a search.</summary>
        private AccesstoolPort DevicePort()
        {
            Discover();
            var port = PortManager.Instance.GetPortByName<AccesstoolPort>(DeviceFixture.Serial);
            Assert.NotNull(port);
            return port;
        }

        /// <summary>Runs an operation and waits for its ok or error event.</summary>
        private CommunicationExceptionEventArgs Run(Action start, Action<EventHandler> addOk, Action<EventHandler> removeOk,
            Action<EventHandler<CommunicationExceptionEventArgs>> addError, Action<EventHandler<CommunicationExceptionEventArgs>> removeError)
        {
            // This stays null when the ok event ends the operation, so callers check success with
            // Assert.Null and read failures from the returned arguments.
            CommunicationExceptionEventArgs error = null;
            var ended = new ManualResetEventSlim();
            EventHandler onOk = (s, e) => ended.Set();
            EventHandler<CommunicationExceptionEventArgs> onError = (s, e) => { error = e; ended.Set(); };
            addOk(onOk);
            addError(onError);
            start();
            Assert.True(ended.Wait(10000));
            SpinWait.SpinUntil(() => !Service.IsAnyOperationRunning, 5000);
            removeOk(onOk);
            removeError(onError);
            return error;
        }

        private CommunicationExceptionEventArgs SetPassword(AccesstoolPort port, string current, string next)
        {
            return Run(() => Service.SetPassword(port, current, next), h => Service.SetPasswordOperationOk += h, h => Service.SetPasswordOperationOk -= h,
                h => Service.SetPasswordOperationError += h, h => Service.SetPasswordOperationError -= h);
        }

        private List<GetEventosReceiveFrame> GetEventos(AccesstoolPort port, string password, out CommunicationExceptionEventArgs error)
        {
            var events = new List<GetEventosReceiveFrame>();
            EventHandler<FrameEventArgs<GetEventosReceiveFrame>> onData = (s, e) => { lock (events) { events.AddRange(e.Frames); } };
            Service.GetEventosOperationDataReceived += onData;
            error = Run(() =>
            {
                Service.GetEventos(port, password);
                // Both flags are already set when GetEventos returns, so the call returns before
                // the download has finished.
                Assert.True(Service.IsAnyOperationRunning);
                Assert.True(port.IsAnyOperationRunning);
            }, h => Service.GetEventosOperationFinished += h, h => Service.GetEventosOperationFinished -= h,
                h => Service.GetEventosOperationError += h, h => Service.GetEventosOperationError -= h);
            Service.GetEventosOperationDataReceived -= onData;
            Assert.False(Service.IsAnyOperationRunning);
            Assert.False(port.IsAnyOperationRunning);
            return events;
        }

        [Fact]
        public void GetConnectedDevicesFindsTheDeviceAndClosesTheSilentPort()
        {
            // Only differences are checked, because the silent device's counter keeps growing
            // across tests that share it.
            var silentFrames = _fixture.SilentDevice.FramesReceived;

            var frame = Assert.Single(Discover());

            Assert.Equal(DeviceFixture.Serial, frame.NumeroSerie);
            Assert.Equal("ACL", frame.TipoDevice);
            // Each version byte string is read as two hex digits, major then minor: "3A" becomes
            // 3.10 and "2F" becomes 2.15.
            Assert.Equal(new[] { new Version(1, 2), new Version(3, 10), new Version(0, 1), new Version(2, 15) },
                new[] { frame.VersionHardware, frame.VersionFirmware, frame.VersionBoot, frame.VersionSoftware });
            Assert.InRange(frame.Fecha, _fixture.Device.Clock.AddSeconds(-10), _fixture.Device.Clock);
            // The flags follow bits 0 to 4 of Channels. With 0x15 they are true, false, true,
            // false, true. Channels is read live because the configuration test changes it.
            Assert.Equal(new[] { _fixture.Device.Channels & 1, _fixture.Device.Channels & 2, _fixture.Device.Channels & 4, _fixture.Device.Channels & 8, _fixture.Device.Channels & 16 }.Select(b => b != 0),
                new[] { frame.IsEmisorCanal1Enabled, frame.IsEmisorCanal2Enabled, frame.IsEmisorCanal3Enabled, frame.IsEmisorCanal4Enabled, frame.IsTagCanal1Enabled });
            Assert.Equal("/dev/ttyUSB0", PortManager.Instance.GetPortByName<AccesstoolPort>(DeviceFixture.Serial).Address);
            // The silent port got the request and its one retry, and was closed: it opens again.
            Assert.Equal(2, _fixture.SilentDevice.FramesReceived - silentFrames);
            var silent = new AccesstoolPort("silent", "/dev/ttyUSB1");
            silent.Open();
            silent.Close();
        }

        [Fact]
        public void GetEventosDeliversEveryStoredEventOrRefusesAWrongPassword()
        {
            var port = DevicePort();
            CommunicationExceptionEventArgs error;

            var events = GetEventos(port, "123456", out error);

            Assert.Null(error);
            // The comparison is element by element, so every stored event must arrive once and in
            // stored order.
            Assert.Equal(_fixture.Device.Events.Select(e => Tuple.Create(e.Fecha, e.Canal, (int)e.TipoCodigo, e.Codigo)),
                events.Select(e => Tuple.Create(e.Fecha, e.Canal, (int)e.TipoCodigo, e.Codigo)));

            // This runs on the same port after the successful read. A wrong password yields no
            // events and an error with this message.
            Assert.Empty(GetEventos(port, "654321", out error));
            Assert.Equal("La Contraseña introducida no es correcta.", error.Exception.Message);
        }

        [Fact]
        public void DeviceFoundTwiceStillDeliversAllItsEvents()
        {
            // This search plus the one inside DevicePort finds the device twice. Events lost or
            // repeated because of that would change the count.
            Discover();
            var port = DevicePort();
            CommunicationExceptionEventArgs error;

            Assert.Equal(_fixture.Device.Events.Count, GetEventos(port, "123456", out error).Count);
        }

        [Fact]
        public void SetPasswordChangesTheDevicePasswordOnlyWithTheCurrentOne()
        {
            var port = DevicePort();

            Assert.Null(SetPassword(port, "123456", "654321"));
            Assert.Equal("654321", _fixture.Device.Password);
            // The old password is refused, and the refused call leaves the stored password
            // unchanged.
            Assert.NotNull(SetPassword(port, "123456", "111111"));
            Assert.Equal("654321", _fixture.Device.Password);
            // Restores the fixture's password, which the other tests rely on.
            Assert.Null(SetPassword(port, "654321", "123456"));
        }

        [Fact]
        public void SetFechaSetsTheClockThatGetInfoReports()
        {
            var port = DevicePort();
            var date = new DateTime(2025, 2, 3, 4, 5, 6);

            Assert.Null(Run(() => Service.SetFecha(port, "123456", date), h => Service.SetFechaOperationOk += h, h => Service.SetFechaOperationOk -= h,
                h => Service.SetFechaOperationError += h, h => Service.SetFechaOperationError -= h));

            // A new search reads the clock back from the device info reply.
            Assert.InRange(Assert.Single(Discover()).Fecha, date, date.AddSeconds(10));
        }

        [Fact]
        public void SetDeviceConfigurationSetsTheChannelsThatGetInfoReports()
        {
            var port = DevicePort();

            Assert.Null(Run(() => Service.SetDeviceConfiguration(port, "123456", false, true, false, true, true),
                h => Service.SetDeviceConfigurationOperationOk += h, h => Service.SetDeviceConfigurationOperationOk -= h,
                h => Service.SetDeviceConfigurationOperationError += h, h => Service.SetDeviceConfigurationOperationError -= h));

            // The five flags map to bits 0 to 4, so false, true, false, true, true sets bits 1, 3
            // and 4: 2 + 8 + 16 = 0x1A.
            var frame = Assert.Single(Discover());
            Assert.Equal(new[] { false, true, false, true, true },
                new[] { frame.IsEmisorCanal1Enabled, frame.IsEmisorCanal2Enabled, frame.IsEmisorCanal3Enabled, frame.IsEmisorCanal4Enabled, frame.IsTagCanal1Enabled });
            Assert.Equal(0x1A, _fixture.Device.Channels);
        }

        private class InfoClient
        {
            public readonly ManualResetEventSlim TimedOut = new ManualResetEventSlim();

            /// <summary>
            /// Listens only to the timeout topic of the info operation's context, which tells the
            /// test when the operation gave up.
            /// </summary>
            [EventListener("GetInfoOperacion", "GetInfoOperacionTimeout")]
            private void OnTimeout(object message)
            {
                TimedOut.Set();
            }
        }

        [Fact]
        public void DeviceThatDoesNotAnswerTimesOutAfterTheRetries()
        {
            var frames = _fixture.SilentDevice.FramesReceived;
            var port = new AccesstoolPort("silent", "/dev/ttyUSB1");
            port.Open();
            var client = new InfoClient();
            var operation = new GetDeviceInfoOperation(port);
            operation.RouteEvents(client);

            // The operation is queued on the command manager directly, bypassing the service and
            // discovery, against a port opened by hand.
            global::CommandManager.CommandManager.Instance.EnqueueCommand(operation, client);

            Assert.True(client.TimedOut.Wait(10000));
            operation.UnrouteEvents(client);
            port.Close();
            // Four frames reached the silent device, twice the two that discovery sends it.
            Assert.Equal(4, _fixture.SilentDevice.FramesReceived - frames);
        }
    }

    public class AutomaticDevicesUpdateTests
    {
        [Fact]
        public void TimerFiresAfterTheConfiguredSeconds()
        {
            // The interval is 2 seconds only while the service is constructed and is changed to 5
            // before starting. The timing checks below expect 2, so the service takes the interval
            // when it is built.
            ServiceLocator.ConfigurationService.DevicesUpdateSeconds = 2;
            var service = new OperationsServiceLayer();
            ServiceLocator.ConfigurationService.DevicesUpdateSeconds = 5;
            var fired = new ManualResetEventSlim();
            service.UpdateDeviceTimerFired += (s, e) => fired.Set();
            var watch = Stopwatch.StartNew();

            service.StartAutomaticDevicesUpdate();

            Assert.True(fired.Wait(5000));
            service.StopAutomaticDevicesUpdate();
            // 900 to 3000 ms brackets the 2-second interval; a 5-second one would fail both the
            // wait and this range.
            Assert.InRange(watch.ElapsedMilliseconds, 900, 3000);
        }
    }
}
