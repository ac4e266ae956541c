/*
 * Checks the EasyKool plug-in pieces: that the Autofac modules register the expected types and
 * lifetimes, and that the structure description and converter keep their tree rules and keys. It
 * also checks that import, the import refrigerant check, storing and pasting act on real node
 * attributes and files. Most tests start from a fresh Archive and a temp folder, import a
 * MeasurementFile into its customer and read string attributes back through Value. Ask drives the
 * console prompt of the import check by swapping Console.In and Console.Out around a single call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using Obbera.Application.EasyKool3;
using Obbera.Application.EasyKool3.Module;
using Obbera.Application.Interfaces;
using Obbera.Base;
using Obbera.Base.StructureDescription;
using Obbera.Base.StructureDescription.EasyKool;
using Obbera.Base.StructureDescription.Enum;
using Obbera.BusinessObjects.Archive.Interfaces;
using Obbera.BusinessObjects.Instrument.Interfaces;
using Obbera.BusinessObjects.Measurement;
using Obbera.Framework.Archive.BL.Interfaces;
using Obbera.Framework.Archive.DA;
using Obbera.Framework.Archive.DA.Interfaces;
using Obbera.Instrument.Obbera835;
using Obbera.Modules.EasyKool;
using Obbera.Modules.Interfaces;
using Obbera.Modules.Refrigerants.Module;
using Xunit;

namespace Tests.Obbera
{
    public class PluginTests
    {
        [Fact]
        public void ModulesResolveWhatTheyRegister()
        {
            // Besides the five modules, only the explorer is registered by hand, taken from a
            // fresh Archive.
            var builder = new ContainerBuilder();
            builder.RegisterModule<CoreApplicationConfigEasyKoolModule>();
            builder.RegisterModule<CorePersistencyManagerEasyKoolModule>();
            builder.RegisterModule<CoreDescriptionConverterEasyKool>();
            builder.RegisterModule<CoreMeasurmentImportEasyKoolModule>();
            builder.RegisterModule<CoreRefrigerantsModule>();
            builder.RegisterInstance<IArchiveExplorer>(new Archive().Explorer);
            var container = builder.Build();

            Assert.IsType<ApplicationConfigEasyKool3>(container.Resolve<IApplicationConfig>());
            // Assert.Same on two resolves shows one shared instance for the config and the
            // persistency manager; the Assert.NotSame checks below show a new instance per resolve
            // for import, converter and structure description.
            Assert.Same(container.Resolve<IApplicationConfig>(), container.Resolve<IApplicationConfig>());
            Assert.IsType<PcPersistencyManager>(container.Resolve<IPersistencyManager>());
            Assert.Same(container.Resolve<IPersistencyManager>(), container.Resolve<IPersistencyManager>());
            Assert.IsType<EasyKoolMeasurementImport>(container.Resolve<IMeasurementImport>());
            Assert.NotSame(container.Resolve<IMeasurementImport>(), container.Resolve<IMeasurementImport>());
            Assert.IsType<DescriptionConverterEasyKool>(container.Resolve<IDescriptionConverter>());
            Assert.NotSame(container.Resolve<IDescriptionConverter>(), container.Resolve<IDescriptionConverter>());
            Assert.IsType<StructureDescriptionEasyKool>(container.Resolve<IStructureDescription>());
            Assert.NotSame(container.Resolve<IStructureDescription>(), container.Resolve<IStructureDescription>());
            // The named collection must hold exactly these two page types in this order, since
            // Assert.Equal on sequences also compares order.
            Assert.Equal(new[] { typeof(RefrigerantConsumptionViewModel), typeof(RefrigerantStockListViewModel) },
                container.ResolveNamed<IEnumerable<IObberaPage>>("Obbera.ObberaPage").Select(p => p.GetType()));
        }

        [Fact]
        public void StructureDescriptionTakesOnlyCustomersAtTheRootAndMeasurementsEverywhere()
        {
            var description = new StructureDescriptionEasyKool();
            var nodes = description.RootDescription.Nodes;
            // The root node also appears in Nodes, so it is excluded; Single throws if a type has
            // no node, or more than one, besides the root.
            Func<NodeType, Node> node = type => nodes.Single(n => n.NodeType == type && n != description.RootNodeDescription);

            // The root allows exactly one child type, Customer, and cannot be renamed.
            Assert.Equal(NodeType.Customer, Assert.Single(description.RootNodeDescription.AllowedChildren).NodeType);
            Assert.False(description.RootNodeDescription.IsRenameAllowed);
            foreach (var type in new[] { NodeType.Customer, NodeType.MeasureSite, NodeType.Installation, NodeType.Component })
            {
                // Each of these four container types must accept Measurement children, so a
                // measurement can sit at any level below the root.
                Assert.Contains(node(NodeType.Measurement), node(type).AllowedChildren);
            }
            // No node of any type allows cut, copy, paste or single-node removal.
            Assert.All(nodes, n => Assert.False(n.IsCutAllowed || n.IsCopyAllowed || n.IsPasteAllowed || n.IsSingleNodeRemoveAllowed));
            // Keyed by AttributeType, so ToDictionary throws if the measurement node carries two
            // attributes of the same type.
            var measurement = node(NodeType.Measurement).Attributes.ToDictionary(a => a.AttributeType);
            // The attribute types come from three different enums, which is why the list is typed
            // object; each listed one must be read-only.
            Assert.All(new object[] { StringAttributeType.Attribute1, StringAttributeType.Attribute2, DateTimeAttributeType.MeasureStart,
                DateTimeAttributeType.MeasureEnd, StringAttributeType.MeasureBy, StringAttributeType.MeasurePlace, StringAttributeType.MeasureSoftware,
                StringAttributeType.MeasureGeneral, StringAttributeType.Protocol, FloatAttributeType.ProbeOffset }, t => Assert.True(measurement[t].IsReadOnly));
            Assert.False(measurement[StringAttributeType.NodeTypePath].IsVisible);
            // Within each node the (GroupIndex, KeyCode) pairs must be unique: the count of
            // distinct pairs has to equal the attribute count.
            Assert.All(nodes, n => Assert.Equal(n.Attributes.Count, n.Attributes.Select(a => new { a.GroupIndex, a.KeyCode }).Distinct().Count()));
        }

        [Fact]
        public void ConverterMapsNodeTypesToKeysAndImages()
        {
            var converter = new DescriptionConverterEasyKool();

            // A key is the enum name behind a fixed prefix; a bare name such as Customer, or an
            // unknown suffix, maps to NodeType.Unknown instead of throwing.
            Assert.Equal("Enum.Archive.Node.Installation", converter.TypeToString(NodeType.Installation));
            Assert.Equal(NodeType.Installation, converter.StringToNodeType(converter.TypeToString(NodeType.Installation)));
            Assert.Equal(NodeType.Unknown, converter.StringToNodeType("Customer"));
            Assert.Equal(NodeType.Unknown, converter.StringToNodeType("Enum.Archive.Node.Nothing"));
            // Image names depend on state: the changed image of Customer and the new image of
            // Component carry the Changed suffix, Measurement's changed image has none, and
            // Unknown and, for Add, Instrument fall back to the folder image.
            Assert.Equal("ExplorerTreeViewKundeChanged", converter.TypeToChangedNodeImage(NodeType.Customer));
            Assert.Equal("ExplorerTreeViewMessung", converter.TypeToChangedNodeImage(NodeType.Measurement));
            Assert.Equal("ExplorerTreeViewKomponenteChanged", converter.TypeToNewNodeImage(NodeType.Component));
            Assert.Equal("ExplorerTreeViewOrdner", converter.TypeToUnchangedNodeImage(NodeType.Unknown));
            Assert.Equal("SymbolBarAddMessung", converter.TypeToAddNodeImage(NodeType.Measurement));
            Assert.Equal("ExplorerTreeViewOrdner", converter.TypeToAddNodeImage(NodeType.Instrument));
        }

        private static string Value(Archive archive, IArchiveNode node, StringAttributeType type)
        {
            // The node must be an ArchiveNodeData, otherwise the cast throws.
            return archive.Description.GetStringValue((ArchiveNodeData)node, type);
        }

        [Fact]
        public void ImportAddsOneMeasurementPerFileWithItsOwnCopy()
        {
            var archive = new Archive();
            var folder = Archive.TempFolder();
            var files = new[] { Archive.MeasurementFile(folder, "Kaelteanlage1", "R134A"), Archive.MeasurementFile(folder, "Kaelteanlage2", "R134A") };

            // Import runs with null as its second constructor argument; each file becomes one
            // child of the customer, named after the file without extension, in the order given.
            new EasyKoolMeasurementImport(archive.Explorer, null).Import(archive.Customer, files);

            Assert.Equal(new[] { "Kaelteanlage1", "Kaelteanlage2" }, archive.Customer.Children.Select(c => c.Name));
            var measurement = archive.Customer.Children[0];
            Assert.Equal(NodeType.Measurement, measurement.Description.NodeType);
            // Values come from the XML written by MeasurementFile: three Row elements give
            // DataCount 3, and an end of 11:30:15 after a start of 10:00:00 gives Duration
            // 01:30:15.
            Assert.Equal("3", Value(archive, measurement, StringAttributeType.DataCount));
            Assert.Equal("Syvevan 558", Value(archive, measurement, StringAttributeType.Instrument));
            Assert.Equal("55801234", Value(archive, measurement, StringAttributeType.SerialNumber));
            Assert.Equal("R134A", Value(archive, measurement, StringAttributeType.Refrigerant));
            Assert.Equal("Absolute", Value(archive, measurement, StringAttributeType.PressureMode));
            Assert.Equal("01:30:15", Value(archive, measurement, StringAttributeType.Duration));
            // The start time is read as a typed parameter, looked up by its converted key in the
            // measurement description's DateTime parameters, rather than as a string attribute.
            var start = archive.Description.ObberaArchiveNodeDescriptions[NodeType.Measurement].DateTimeParameters.ObberaFrameworkParameters[Converter.TypeToString(DateTimeAttributeType.StartTime)];
            Assert.Equal(new DateTime(2024, 3, 5, 10, 0, 0), measurement.GetParameter(start).Value);
            // Import records a copy, not the source path: the copy differs from the source and
            // from the other measurement's copy but has the same content.
            var copy = Value(archive, measurement, StringAttributeType.MeasurementFile);
            Assert.NotEqual(files[0], copy);
            Assert.NotEqual(copy, Value(archive, archive.Customer.Children[1], StringAttributeType.MeasurementFile));
            Assert.Equal(File.ReadAllText(files[0]), File.ReadAllText(copy));
        }

        private static string Ask(Func<bool> check, string answer)
        {
            // Output is captured so the caller can see whether a question was printed; the answer
            // plus a newline is what the check reads from Console.In.
            var output = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(output);
            Console.SetIn(new StringReader(answer + "\n"));
            try
            {
                Assert.True(check());
            }
            finally
            {
                // Restored in finally so that a failing check still leaves the console usable;
                // Console.In is reset to an empty reader, not to the earlier one.
                Console.SetOut(stdout);
                Console.SetIn(new StringReader(string.Empty));
            }
            return output.ToString();
        }

        [Fact]
        public void ImportCheckAsksBeforeChangingADifferentRefrigerantOnAnAncestor()
        {
            var archive = new Archive();
            var site = archive.Add(archive.Customer, NodeType.MeasureSite, "Standort");
            var installation = archive.Add(site, NodeType.Installation, "Anlage");
            // The refrigerant is set on the site, the installation's parent, and not on the
            // installation itself.
            archive.Description.SetStringValueToNode(site, StringAttributeType.Refrigerant, "R404A");
            var check = new EasyKoolImportCheck(null, archive.Explorer);

            // A different refrigerant on an ancestor makes the check print the question key, and
            // answering n leaves R404A on the site.
            Assert.Contains("Archive.SameRefrigerant.Question", Ask(() => check.IsSameRefrigerant(installation, "R134A"), "n"));
            Assert.Equal("R404A", Value(archive, site, StringAttributeType.Refrigerant));
            // No question is printed for the same refrigerant, nor for r744 or CO2, even though
            // those differ from R404A.
            Assert.Empty(Ask(() => check.IsSameRefrigerant(installation, "R404A"), "y"));
            Assert.Empty(Ask(() => check.IsSameRefrigerant(installation, "r744"), "y"));
            Assert.Empty(Ask(() => check.IsSameRefrigerant(installation, "CO2"), "y"));
            Assert.Equal("R404A", Value(archive, site, StringAttributeType.Refrigerant));

            // Answering y to a real difference writes R134A onto the site, where the old value
            // sat, while the installation stays without a value of its own.
            Ask(() => check.IsSameRefrigerant(installation, "R134A"), "y");
            Assert.Equal("R134A", Value(archive, site, StringAttributeType.Refrigerant));
            Assert.Null(Value(archive, installation, StringAttributeType.Refrigerant));
        }

        [Fact]
        public void StoreCopiesMeasurementFilesIntoBasePathAndDeletesThoseOfDeletedNodes()
        {
            var archive = new Archive();
            var folder = Archive.TempFolder();
            new EasyKoolMeasurementImport(archive.Explorer, null).Import(archive.Customer, new[] { Archive.MeasurementFile(folder, "Messung", "R22") });
            var measurement = archive.Customer.Children[0];
            var imported = Value(archive, measurement, StringAttributeType.MeasurementFile);
            // BasePath is set only after the import, so the imported copy lies elsewhere and Store
            // has to copy it into BasePath and repoint the attribute.
            archive.PersistencyManager.BasePath = Path.Combine(folder, "Archiv");

            archive.PersistencyManager.Store();

            var stored = Value(archive, measurement, StringAttributeType.MeasurementFile);
            Assert.Equal(archive.PersistencyManager.BasePath, Path.GetDirectoryName(stored));
            Assert.Equal(File.ReadAllText(imported), File.ReadAllText(stored));
            // A successful Store clears the node's modification state.
            Assert.Equal(ModificationData.None, measurement.Modification);

            // Marking the node Delete and storing again removes both the node and its stored file.
            measurement.Modification = ModificationData.Delete;
            archive.PersistencyManager.Store();

            Assert.False(File.Exists(stored));
            Assert.Empty(archive.Customer.Children);
        }

        /// <summary>
        /// Stands in for both device interfaces and records the node it was asked to copy, so the
        /// test can tell whether the handler went to the device.
        /// </summary>
        private class DeviceStorage : IDeviceStorage, IDeviceDescription
        {
            public IArchiveNode Copied;

            public void CopyNodeToPc(IArchiveNode node, IObberaArchiveTreeDescription pcTreeDescription, string path, IDeviceDescription deviceDescription)
            {
                Copied = node;
            }
        }

        [Fact]
        public void PasteGivesANewGuidAndACopyOrReadsThroughTheDevice()
        {
            var archive = new Archive();
            var folder = Archive.TempFolder();
            new EasyKoolMeasurementImport(archive.Explorer, null).Import(archive.Customer, new[] { Archive.MeasurementFile(folder, "Messung", "R22") });
            var measurement = archive.Customer.Children[0];
            var guid = Value(archive, measurement, StringAttributeType.Guid);
            var file = Value(archive, measurement, StringAttributeType.MeasurementFile);
            var device = new DeviceStorage();
            var handler = new MeasurementPasteHandler();

            // With 1 as the third argument and the measurement file present, the handler gives the
            // node a new Guid and a new copy of the file, and the device is not called.
            handler.CopyNodeToPc(measurement, archive.Description, 1, folder, device, device);

            Assert.NotNull(guid);
            Assert.NotEqual(guid, Value(archive, measurement, StringAttributeType.Guid));
            Assert.NotEqual(file, Value(archive, measurement, StringAttributeType.MeasurementFile));
            Assert.Equal(File.ReadAllText(file), File.ReadAllText(Value(archive, measurement, StringAttributeType.MeasurementFile)));
            Assert.Null(device.Copied);

            // Once the file is gone, the call with 2 goes to the device; so does a measurement
            // that never had a file.
            File.Delete(Value(archive, measurement, StringAttributeType.MeasurementFile));
            handler.CopyNodeToPc(measurement, archive.Description, 2, folder, device, device);
            Assert.Same(measurement, device.Copied);

            var fromDevice = archive.Add(archive.Customer, NodeType.Measurement, "Im Geraet");
            handler.CopyNodeToPc(fromDevice, archive.Description, 2, folder, device, device);
            Assert.Same(fromDevice, device.Copied);
        }
    }
}
