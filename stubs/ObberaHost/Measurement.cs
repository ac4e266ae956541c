// Stand-in for the host program that loads the measurement-archive plug-ins: its measurement
// protocol and the reader of measurement files, in the plainest XML that holds what IProtocol
// gives (the README shows one).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Obbera.BusinessObjects.Measurement.Interfaces;

namespace Obbera.BusinessObjects.Measurement.Interfaces
{
    public enum PressureMode
    {
        Relative, Absolute
    }

    public class OptionalInformations
    {
        public string Refrigerant { get; set; }
        public PressureMode PressureMode { get; set; }
    }

    public interface IProtocol
    {
        string Instrument { get; set; }
        string SerialNumber { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        OptionalInformations OptionalInformations { get; }
        List<string> MeasureDataRows { get; }
    }
}

namespace Obbera.BusinessObjects.Measurement
{
    public class Protocol : IProtocol
    {
        public string Instrument { get; set; }
        public string SerialNumber { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public OptionalInformations OptionalInformations { get; private set; }
        public List<string> MeasureDataRows { get; private set; }

        public Protocol()
        {
            OptionalInformations = new OptionalInformations();
            MeasureDataRows = new List<string>();
        }
    }

    public static class ProtocolManager
    {
        /// <summary>
        /// Reads a measurement file: a Protocol element with Instrument, SerialNumber, StartTime,
        /// EndTime, Refrigerant, PressureMode and a Rows element of Row elements.
        /// </summary>
        public static IProtocol ReadDataIntoProtocol(IProtocol protocol, string fileName)
        {
            var root = XDocument.Load(fileName).Root;
            protocol.Instrument = (string)root.Element("Instrument");
            protocol.SerialNumber = (string)root.Element("SerialNumber");
            protocol.StartTime = DateTime.Parse((string)root.Element("StartTime"), CultureInfo.InvariantCulture);
            protocol.EndTime = DateTime.Parse((string)root.Element("EndTime"), CultureInfo.InvariantCulture);
            protocol.OptionalInformations.Refrigerant = (string)root.Element("Refrigerant");
            protocol.OptionalInformations.PressureMode = (PressureMode)Enum.Parse(typeof(PressureMode), (string)root.Element("PressureMode") ?? "Relative");
            protocol.MeasureDataRows.Clear();
            var rows = root.Element("Rows");
            if (rows != null)
            {
                protocol.MeasureDataRows.AddRange(rows.Elements("Row").Select(r => r.Value));
            }
            return protocol;
        }
    }
}
