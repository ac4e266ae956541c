/*
 * Builds an in-memory archive for the tests. One tree description over the EasyKool structure is
 * shared by an explorer and a persistency manager, and a single customer node sits under the root.
 * Add creates typed child nodes, while TempFolder and MeasurementFile supply a fresh directory and
 * a small protocol XML for the import and store tests.
 */
using System;
using System.IO;
using Obbera.Base.StructureDescription.EasyKool;
using Obbera.Base.StructureDescription.Enum;
using Obbera.BusinessObjects.Archive;
using Obbera.Framework.Archive.BL.Interfaces;
using Obbera.Framework.Archive.DA;
using Obbera.Modules.EasyKool;

namespace Tests.Obbera
{
    /// <summary>
    /// The host's part, as the tests need it: an archive described by the EasyKool structure,
    /// kept by the persistency manager, with one customer below its root.
    /// </summary>
    public class Archive
    {
        public readonly ObberaArchiveTreeDescription Description = new ObberaArchiveTreeDescription(new StructureDescriptionEasyKool());
        public readonly ArchiveExplorer Explorer;
        public readonly PcPersistencyManager PersistencyManager = new PcPersistencyManager();
        public readonly ArchiveNodeData Customer;

        public Archive()
        {
            Explorer = new ArchiveExplorer(Description);
            // Both assignments come before Initialize, and the customer is added only after it,
            // because it hangs below RootNodeData.
            PersistencyManager.ArchiveTreeDescription = Description;
            ((global::Obbera.Framework.Archive.DA.Interfaces.IPersistencyManagerFileBased)PersistencyManager).TreeDescriptionData = Description;
            PersistencyManager.Initialize();
            Customer = (ArchiveNodeData)Add(PersistencyManager.RootNodeData, NodeType.Customer, "Kunde");
        }

        public IArchiveNode Add(IArchiveNode parent, NodeType type, string name)
        {
            // The child's node description is looked up by type, so a type absent from
            // ObberaArchiveNodeDescriptions fails at the indexer.
            var child = parent.CreateChild(Description.ObberaArchiveNodeDescriptions[type].FrameworkNodeDescription);
            child.Name = name;
            return child;
        }

        public static string TempFolder()
        {
            // The GUID in N format keeps each call's folder distinct; nothing here deletes it
            // afterwards.
            var folder = Path.Combine(Path.GetTempPath(), "obbera-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string MeasurementFile(string folder, string name, string refrigerant)
        {
            var path = Path.Combine(folder, name + ".xml");
            // The three Row elements are what the import reports as DataCount 3; only the
            // refrigerant varies between calls.
            File.WriteAllText(path, "<Protocol><Instrument>Syvevan 558</Instrument><SerialNumber>55801234</SerialNumber>" +
                "<StartTime>2024-03-05T10:00:00</StartTime><EndTime>2024-03-05T11:30:15</EndTime>" +
                "<Refrigerant>" + refrigerant + "</Refrigerant><PressureMode>Absolute</PressureMode>" +
                "<Rows><Row>1;2</Row><Row>3;4</Row><Row>5;6</Row></Rows></Protocol>");
            return path;
        }
    }
}
