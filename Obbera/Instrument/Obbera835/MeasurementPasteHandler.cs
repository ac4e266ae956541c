/*
 * Prepares a measurement node that is pasted from a device archive into the PC archive.
 * CopyNodeToPc first gives the node a fresh GUID. It then tries to copy the XML file named by the
 * node's MeasurementFile parameter into a unique temporary file and points the parameter at that
 * copy. Only when no file was copied does it fall back to reading the measurement from the device
 * storage, and it logs an error when there is no device either. PasteArchiveNode does nothing
 * here.
 */
using System;
using System.IO;
using Common.Logging;
using Obbera.Base;
using Obbera.Base.StructureDescription;
using Obbera.Base.StructureDescription.Enum;
using Obbera.BusinessObjects.Archive.Interfaces;
using Obbera.BusinessObjects.Instrument.Interfaces;
using Obbera.BusinessObjects.Measurement.Interfaces;
using Obbera.Framework.Archive.BL.Interfaces;
using Obbera.Framework.Archive.BL.Interfaces.Description.Parameters;

namespace Obbera.Instrument.Obbera835
{
    /// <summary>
    /// The attribute pairs this handler with the ComfortSoftware program type and with Measurement
    /// nodes.
    /// </summary>
    [ObberaArchiveNodePasteHandlerAttribute(ProgramType.ComfortSoftware, NodeType.Measurement)]
    public class MeasurementPasteHandler : IObberaArchiveNodePasteHandler
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        public MeasurementPasteHandler()
        {
            Log.Info("creating instance of MeasurementPasteHandler");
        }

        /// <summary>
        /// Returns true only when an existing XML file was found and copied. The parameter
        /// description is looked up by the MeasurementFile attribute name, and a node that lacks it
        /// leaves xmlPath empty, so nothing is copied. A relative path is resolved against
        /// rootPath: with rootPath "D:\Data" and value "M0001.XML", the file sought is
        /// "D:\Data\M0001.XML".
        /// </summary>
        private static bool CopyFile(IArchiveNode nodeToBePasted, IObberaArchiveNodeDescription nodeDescription, string rootPath)
        {
            bool copied = false;

            string attributeType = Converter.TypeToString(StringAttributeType.MeasurementFile);
            string xmlPath = "";
            IStringParameterDescription parameter = null;

            if (nodeDescription.StringParameters.ObberaFrameworkParameters.ContainsKey(attributeType))
            {
                parameter = nodeDescription.StringParameters.ObberaFrameworkParameters[attributeType];
            }

            if (parameter != null && nodeToBePasted.ContainsParameter(parameter))
            {
                try
                {
                    xmlPath = nodeToBePasted.GetParameter(parameter).Value;
                    if (!Path.IsPathRooted(xmlPath))
                    {
                        xmlPath = Path.Combine(rootPath, xmlPath);
                    }
                }
                catch (Exception exc)
                {
                    // A failure while reading the value is only logged. xmlPath keeps whatever it
                    // held last, and the file test below decides whether anything is copied.
                    Log.ErrorFormat("MeasurementPasteHandler.CopyFile: can't get out attribute StringAttributeType.MeasurementFile, {0}", exc.Message);
                }
            }

            // The extension test uses Contains, so ".xml" and ".XML" both pass. A source file that
            // no longer exists is not copied, so the caller reads the measurement from the device.
            if (!string.IsNullOrWhiteSpace(xmlPath) && Path.GetExtension(xmlPath).ToLower().Contains("xml") && File.Exists(xmlPath))
            {
                copied = true;
                // we have to make this file unique
                var tempFile = Path.GetTempFileName();
                // GetTempFileName supplies a unique name, and switching the extension to XML keeps
                // the copy an XML file. The copy overwrites any file already at that path.
                var destFile = Path.ChangeExtension(tempFile, "XML");
                File.Copy(xmlPath, destFile, true);

                // The node now refers to the temporary copy, a rooted path outside the archive
                // folder, so PcPersistencyManager.Store later copies it into BasePath under a new
                // name.
                nodeToBePasted.GetParameter(parameter).Value = destFile;
            }
            return copied;
        }
        /// <summary>
        /// Gives the pasted node a new GUID string when both the description and the node carry the
        /// Guid parameter; otherwise the node keeps its value. Errors while setting it are only
        /// logged.
        /// </summary>
        private static void ReplaceGuid(IArchiveNode nodeToBePasted, IObberaArchiveNodeDescription nodeDescription)
        {
            string attributeType = Converter.TypeToString(StringAttributeType.Guid);
            IStringParameterDescription parameter = null;

            if (nodeDescription.StringParameters.ObberaFrameworkParameters.ContainsKey(attributeType))
            {
                parameter = nodeDescription.StringParameters.ObberaFrameworkParameters[attributeType];
            }

            if (parameter != null && nodeToBePasted.ContainsParameter(parameter))
            {
                try
                {
                    nodeToBePasted.GetParameter(parameter).Value = Guid.NewGuid().ToString();
                }
                catch (Exception exc)
                {
                    Log.ErrorFormat("MeasurementPasteHandler.ReplaceGuid: can't get out attribute StringAttributeType.Guid, {0}", exc.Message);
                }
            }
        }

        public virtual void CopyNodeToPc(IArchiveNode nodeToBePasted, IObberaArchiveTreeDescription pcTreeDescription, int measurementCounterPc, string databaseDataFolder, object deviceStorageObject, object deviceDescriptionObject)
        {
            // Default-Implementation: Node nach PC holen und einfuegen, so wie es im Device steht
            // Moegliche Implementierungen: mehrere Nodes einfuegen, PC Nodes als duplizierte DeviceNodes, Nodes einfuegen wie sie im Device stehen
            bool fileCopied = false;

            // The GUID is replaced before the file copy. If the PC tree has no Measurement
            // description, both steps are skipped and fileCopied stays false, so the device branch
            // below decides. When a local file was copied, the device is not read at all.
            if (pcTreeDescription.ObberaArchiveNodeDescriptions.ContainsKey(NodeType.Measurement))
            {
                var nodeDescription = pcTreeDescription.ObberaArchiveNodeDescriptions[NodeType.Measurement];

                // imports are always new measurements on PC
                ReplaceGuid(nodeToBePasted, nodeDescription);

                // get XML path and copy file to a unique temporary file
                fileCopied = CopyFile(nodeToBePasted, nodeDescription, databaseDataFolder);
            }

            if (deviceDescriptionObject != null && !fileCopied)
            {
                // Both objects arrive untyped and are cast with as, so an object of another type
                // becomes null.
                IDeviceStorage storage = deviceStorageObject as IDeviceStorage;
                IDeviceDescription deviceDescription = deviceDescriptionObject as IDeviceDescription;

                var name = nodeToBePasted.Name;

                try
                {
                    // The device read gets an empty string as its third argument. Any exception is
                    // logged with the node name and stack trace and is not rethrown.
                    storage.CopyNodeToPc(nodeToBePasted, pcTreeDescription, "",
                        deviceDescription);
                }
                catch (Exception exception)
                {
                    Log.Error(name + " : Error reading protocol from device. Reason " + exception.Message + " " + exception.StackTrace);
                }
            }
            else if (deviceDescriptionObject == null && !fileCopied)
            {
                Log.Error("no xml path and no device");
            }
        }

        public virtual void PasteArchiveNode(IObberaArchiveTreeDescription pcTreeDescription, IBeforePasteEventArgs e)
        {
            // Default-Implementation: pass
        }
    }
}
