/*
 * Imports measurement XML files as new measurement children of an archive node in the PC archive.
 * Import reads each file into a protocol and hands it to AddMeasurement. AddMeasurement first runs
 * the refrigerant check, which may ask the user and change a stored refrigerant. It then creates
 * the child, fills its string and date parameters from the protocol and points its MeasurementFile
 * at a temporary copy of the source. All lookups go through the PC explorer's Measurement node
 * description, so the explorer and resource manager must be set, by constructor or by property,
 * before Import or ImportFilter is used.
 */
using System;
using Obbera.Base;
using Obbera.Modules.Interfaces;
using Obbera.BusinessObjects.Archive;
using Obbera.Framework.Archive.BL.Interfaces;
using System.Resources;
using Obbera.BusinessObjects.Archive.Interfaces;
using Obbera.BusinessObjects.Measurement;
using Obbera.BusinessObjects.Measurement.Interfaces;
using Obbera.Base.StructureDescription;
using Obbera.Base.StructureDescription.Enum;
using System.IO;

namespace Obbera.Modules.EasyKool
{
    /// <summary>
    /// Implementation of IMeasurementImport for directly importing measurements if in a similar format
    /// </summary>
    public class EasyKoolMeasurementImport : IMeasurementImport
    {
        /// <summary>
        /// Both fields stay null after the parameterless constructor until the properties set them.
        /// </summary>
        private IArchiveExplorer _explorer;
        private ResourceManager _rm;

        /// <summary>
        /// Initialize an instance of measurement import
        /// </summary>
        public EasyKoolMeasurementImport()
        {
            _explorer = null;
            _rm = null;
        }

        /// <summary>
        /// Initialize an instance of measurement import using a specific ArchiveExplorer and ResourceManager
        /// </summary>
        /// <param name="explorer">Instance of Archive Explorer to be used </param>
        /// <param name="rm">ResourceManager, needed for getting access to language dependent resources</param>
        public EasyKoolMeasurementImport(IArchiveExplorer explorer, ResourceManager rm)
        {
            _explorer = explorer;
            _rm = rm;
        }

        public ResourceManager ResourceManager
        {
            get
            {
                return _rm;
            }
            set
            {
                _rm = value;
            }
        }

        public IArchiveExplorer ArchiveExplorer
        {
            get
            {
                return _explorer;
            }
            set
            {
                _explorer = value;
            }
        }

        /// <summary>
        /// Files are handled in array order. Nothing is caught here, so a file that fails to read
        /// or import stops the loop, and the children already added for earlier files remain.
        /// </summary>
        public void Import(IArchiveNode node, string[] fileNames)
        {

                foreach (var fileName in fileNames)
                {
                    IProtocol protocol = ProtocolManager.ReadDataIntoProtocol(new Protocol(), fileName);
                    AddMeasurement(node, protocol, fileName);
                }
        }

        public string MeasurementExtension
        {
            get { return "xml"; }
        }

        private void AddMeasurement(IArchiveNode node, IProtocol protocol, string path)
        {
            // The child is named after the file without folder or extension, so "C:\In\Run7.xml"
            // gives "Run7".
            var nameOnly = Path.GetFileNameWithoutExtension(path);

            EasyKoolImportCheck checker = new EasyKoolImportCheck(_rm, _explorer);
            // The boolean result is not used. The call matters only for its prompt and for the
            // refrigerant change it may make on the node or one of its ancestors.
            checker.IsSameRefrigerant(node, protocol.OptionalInformations.Refrigerant);

            IArchiveNode child = node.CreateChild(_explorer.PcExplorer.ExplorerDescription.ObberaArchiveNodeDescriptions[NodeType.Measurement].FrameworkNodeDescription);

            child.Name = nameOnly;
            SetStringParameter(child, StringAttributeType.DataCount, protocol.MeasureDataRows.Count.ToString());
            SetStringParameter(child, StringAttributeType.Instrument, protocol.Instrument);
            TimeSpan diff = protocol.EndTime - protocol.StartTime;
            // The duration is formatted as hours, minutes and seconds; the hours go on past a day,
            // so 25h 10m shows as "25:10:00".
            SetStringParameter(child, StringAttributeType.Duration, string.Format("{0:00}:{1:mm\\:ss}", (int)diff.TotalHours, diff));

            // The source is copied to a unique temporary name with an XML extension, so the
            // archive refers to its own copy. PcPersistencyManager.Store later copies such rooted
            // paths into its BasePath.
            var tempFile = Path.GetTempFileName();
            var destFile = Path.ChangeExtension(tempFile, "XML");
            File.Copy(path, destFile, true);

            SetStringParameter(child, StringAttributeType.MeasurementFile, destFile);
            SetStringParameter(child, StringAttributeType.SerialNumber, protocol.SerialNumber);
            SetStringParameter(child, StringAttributeType.Refrigerant, protocol.OptionalInformations.Refrigerant);
            SetStringParameter(child, StringAttributeType.PressureMode, protocol.OptionalInformations.PressureMode.ToString());

            SetDateTimeParameter(child, DateTimeAttributeType.StartTime, protocol.StartTime);
            SetDateTimeParameter(child, DateTimeAttributeType.EndTime, protocol.EndTime);
        }

        /// <summary>
        /// Looks up the parameter description by the attribute's string name in the Measurement
        /// node description, then writes the value through the node's parameter.
        /// SetDateTimeParameter does the same for date parameters.
        /// </summary>
        private void SetStringParameter(IArchiveNode archiveNode, StringAttributeType attribute, string newval)
        {
            var descriptionStr = Converter.TypeToString(attribute);
            var para = _explorer.PcExplorer.ExplorerDescription.ObberaArchiveNodeDescriptions[NodeType.Measurement].StringParameters.ObberaFrameworkParameters[descriptionStr];
            var parameter = archiveNode.GetParameter(para);
            parameter.Value = newval;

        }

        private void SetDateTimeParameter(IArchiveNode archiveNode, DateTimeAttributeType attribute, DateTime newval)
        {
            var descriptionStr = Converter.TypeToString(attribute);
            var para = _explorer.PcExplorer.ExplorerDescription.ObberaArchiveNodeDescriptions[NodeType.Measurement].DateTimeParameters.ObberaFrameworkParameters[descriptionStr];
            var parameter = archiveNode.GetParameter(para);
            parameter.Value = newval;
        }

        /// <summary>
        /// Joins the localized label, a separator and the extension: with label L the filter reads
        /// "L |*.xml".
        /// </summary>
        public string ImportFilter
        {
            get { return Localize.GetText(_rm, "Label.Measurements") + " |*." + MeasurementExtension; }
        }
    }
}
