/*
 * Shared fixture that starts two socat pseudo-terminal pairs and runs a Device on the far end of
 * each in a background thread, so tests can open /dev/ttyUSB0 and /dev/ttyUSB1 as serial ports.
 * The constructor fills the answering device with a known serial, versions, password, channel
 * bits, clock and 400 stored events before starting both pairs. Dispose stops the device threads
 * and then socat. DeviceCollection makes xUnit build one fixture for every class in the "Device"
 * collection, so changes a test makes to the devices carry over to later tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AccesstoolDevice;
using AccesstoolLite.Services;
using Xunit;

namespace Tests.Devices
{
    /// <summary>
    /// Two pseudo-terminal pairs from socat: /dev/ttyUSB0 leads to the device stand-in, /dev/ttyUSB1
    /// to a silent one. Discovery finds them only where /sys/class/tty lists ttyUSB0 and ttyUSB1
    /// (the README's test command sets that up).
    /// </summary>
    public sealed class DeviceFixture : IDisposable
    {
        public const string Serial = "40713";
        public readonly Device Device;
        public readonly Device SilentDevice;
        public readonly OperationsServiceLayer Service = new OperationsServiceLayer();
        private readonly List<Process> _socats = new List<Process>();
        private readonly List<Thread> _devices = new List<Thread>();
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        public DeviceFixture()
        {
            Device = new Device
            {
                Serial = Serial,
                Versions = new[] { "12", "3A", "01", "2F" },
                Password = "123456",
                Channels = 0x15,
                Clock = new DateTime(2023, 6, 1, 8, 30, 0)
            };
            for (var i = 0; i < 400; i++)
            {
                // Events fall 97 minutes apart from the start of 2024, the channel cycles 1 to 4
                // and the code type 0 to 2. The code is 0xA0B000 plus the index as six hex digits:
                // i = 0 gives "A0B000" and i = 399 gives "A0B18F".
                Device.Events.Add(new StoredEvent { Fecha = new DateTime(2024, 1, 1, 0, 0, 0).AddMinutes(i * 97), Canal = i % 4 + 1, TipoCodigo = (byte)(i % 3), Codigo = (0xA0B000 + i).ToString("X6") });
            }
            SilentDevice = new Device { Silent = true };
            Start(Device, "ttyUSB0");
            Start(SilentDevice, "ttyUSB1");
        }

        public static string DevicePath(string name)
        {
            return Path.Combine(Path.GetTempPath(), "accesstool-" + name);
        }

        private void Start(Device device, string name)
        {
            // Links left by an earlier run that was killed would be taken for the new ones.
            File.Delete("/dev/" + name);
            File.Delete(DevicePath(name));
            var socat = Process.Start(new ProcessStartInfo("socat", string.Format(
                "pty,raw,echo=0,link=/dev/{0} pty,raw,echo=0,link={1}", name, DevicePath(name))) { UseShellExecute = false });
            _socats.Add(socat);
            SpinWait.SpinUntil(() => File.Exists("/dev/" + name) && File.Exists(DevicePath(name)), 5000);
            // The device uses the temp-path end while the application opens /dev/name.
            // IsBackground keeps the thread from holding the process open.
            var thread = new Thread(() => device.Run(DevicePath(name), _stop.Token)) { IsBackground = true };
            thread.Start();
            _devices.Add(thread);
        }

        public void Dispose()
        {
            _stop.Cancel();
            // Cancelling and joining come before killing socat, so no device thread is still using
            // its terminal when the pair goes away.
            _devices.ForEach(thread => thread.Join());
            foreach (var socat in _socats)
            {
                socat.Kill();
                socat.WaitForExit();
            }
        }
    }

    [CollectionDefinition("Device")]
    public class DeviceCollection : ICollectionFixture<DeviceFixture>
    {
    }
}
