// Console start of the device stand-in (see Device.cs): a plain peer for AccesstoolLite, not a
// real device.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace AccesstoolDevice
{
    public static class Program
    {
        /// <summary>
        /// Usage: AccesstoolDevice PORT [type=ACL] [serial=00001] [versions=10,10,10,10]
        /// [password=000000] [channels=31] [events=FILE], where each line of FILE is
        /// "yyyy-MM-dd HH:mm:ss channel codeType code", for example "2024-03-05 10:20:30 2 0 A5B3C1".
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: AccesstoolDevice PORT [type=] [serial=] [versions=a,b,c,d] [password=] [channels=] [events=FILE]");
                return 2;
            }
            var device = new Device();
            for (var i = 1; i < args.Length; i++)
            {
                var pair = args[i].Split(new[] { '=' }, 2);
                switch (pair[0])
                {
                    case "type": device.Type = pair[1]; break;
                    case "serial": device.Serial = pair[1]; break;
                    case "versions": device.Versions = pair[1].Split(','); break;
                    case "password": device.Password = pair[1]; break;
                    case "channels": device.Channels = byte.Parse(pair[1]); break;
                    case "events":
                        foreach (var line in File.ReadAllLines(pair[1]))
                        {
                            var fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            if (fields.Length == 5)
                            {
                                device.Events.Add(new StoredEvent
                                {
                                    Fecha = DateTime.ParseExact(fields[0] + " " + fields[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                                    Canal = int.Parse(fields[2]),
                                    TipoCodigo = byte.Parse(fields[3]),
                                    Codigo = fields[4]
                                });
                            }
                        }
                        break;
                }
            }
            Console.WriteLine("Device {0} {1} on {2}, {3} events; Ctrl+C ends it.", device.Type, device.Serial, args[0], device.Events.Count);
            var stop = new CancellationTokenSource();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Cancel(); };
            device.Run(args[0], stop.Token);
            return 0;
        }
    }
}
