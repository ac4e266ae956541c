/*
 * Main builds an Autofac container from the plug-ins' modules plus a host-registered archive
 * explorer. It then prepares the persistency manager the container resolves, creates a customer
 * node under the archive root, imports the measurement files named on the command line below that
 * node, and prints what the archive then holds. Next it finds a paste handler by its attribute and
 * runs it on the first imported measurement. Last, it writes a Syvevan 558 refrigerant file from a
 * hand-built list image. The explorer, the persistency manager and the printing code all use one
 * tree description object, so values the import sets are read back through the same parameter
 * descriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autofac;
using Obbera.Application.EasyKool3;
using Obbera.Application.EasyKool3.Module;
using Obbera.Application.Interfaces;
using Obbera.Base;
using Obbera.Base.StructureDescription;
using Obbera.Base.StructureDescription.Enum;
using Obbera.BusinessObjects.Archive;
using Obbera.BusinessObjects.Instrument.Interfaces;
using Obbera.BusinessObjects.Measurement;
using Obbera.Framework.Archive.DA;
using Obbera.Framework.Archive.DA.Interfaces;
using Obbera.Instrument.Syvevan;
using Obbera.Modules.EasyKool;
using Obbera.Modules.Interfaces;
using Obbera.Modules.Refrigerants.Module;

// Example of the measurement-archive plug-ins, doing the host's part and no more.
// Usage: dotnet run --project examples/ObberaExample -- OUTPUT_FOLDER MEASUREMENT.xml [...]
namespace ObberaExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Both the output folder and at least one measurement file are required, and exit code
            // 2 signals wrong usage.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: ObberaExample OUTPUT_FOLDER MEASUREMENT.xml [...]");
                return 2;
            }
            // The archive base path and the refrigerant file are both built under this full path.
            var output = Path.GetFullPath(args[0]);

            // The host registers the plug-ins' modules and resolves what they register.
            var builder = new ContainerBuilder();
            builder.RegisterModule<CoreApplicationConfigEasyKoolModule>();
            builder.RegisterModule<CorePersistencyManagerEasyKoolModule>();
            builder.RegisterModule<CoreDescriptionConverterEasyKool>();
            builder.RegisterModule<CoreMeasurmentImportEasyKoolModule>();
            builder.RegisterModule<CoreRefrigerantsModule>();
            // SingleInstance makes every resolve give the same explorer. Building it resolves an
            // IStructureDescription, which only the modules registered above can supply.
            builder.Register<IArchiveExplorer>(c => new ArchiveExplorer(new ObberaArchiveTreeDescription(c.Resolve<IStructureDescription>()))).SingleInstance();
            var container = builder.Build();
            var explorer = container.Resolve<IArchiveExplorer>();
            // The cast holds because the explorer was registered with an
            // ObberaArchiveTreeDescription, and PcExplorer is the explorer itself.
            var description = (ObberaArchiveTreeDescription)explorer.PcExplorer.ExplorerDescription;
            var converter = container.Resolve<IDescriptionConverter>();
            // Resolving a named IEnumerable gives every page registered under that name.
            Console.WriteLine("config: {0}; pages: {1}", container.Resolve<IApplicationConfig>().GetType().Name,
                string.Join(", ", container.ResolveNamed<IEnumerable<IObberaPage>>("Obbera.ObberaPage").Select(p => p.GetType().Name)));

            // The archive, from the EasyKool structure description, kept by the persistency manager.
            var persistency = (PcPersistencyManager)container.Resolve<IPersistencyManager>();
            // These must be set before Initialize, which builds the root node from
            // TreeDescriptionData. The same description object serves as both the archive
            // description and the tree data.
            persistency.ArchiveTreeDescription = description;
            persistency.BasePath = Path.Combine(output, "archive");
            ((IPersistencyManagerFileBased)persistency).TreeDescriptionData = description;
            ((IPersistencyManagerFileBased)persistency).Initialize();
            // CreateChild takes the framework node description that the tree description keeps for
            // the Customer node type.
            var customer = persistency.RootNodeData.CreateChild(description.ObberaArchiveNodeDescriptions[NodeType.Customer].FrameworkNodeDescription);
            customer.Name = "Customer";
            description.SetStringValueToNode(customer, StringAttributeType.Refrigerant, "R404A");

            // Import below the customer; a different refrigerant is asked about at the prompt.
            var import = container.Resolve<IMeasurementImport>();
            import.ArchiveExplorer = explorer;
            import.Import(customer, args.Skip(1).ToArray());
            persistency.Store();
            var root = persistency.RootNodeData;
            // The customer created above is the root's first child.
            var customerData = root.Children[0];
            Console.WriteLine("{0} ({1}), refrigerant {2}", customerData.Name, converter.TypeToString(customerData.Description.NodeType),
                description.GetStringValue(customerData, StringAttributeType.Refrigerant));
            foreach (var measurement in customerData.Children)
            {
                // GetStringValue gives null for a parameter the node never got, and Console prints
                // that as an empty field.
                Console.WriteLine("  {0}: {1} rows, {2}, stored as {3}", measurement.Name,
                    description.GetStringValue(measurement, StringAttributeType.DataCount),
                    description.GetStringValue(measurement, StringAttributeType.Duration),
                    description.GetStringValue(measurement, StringAttributeType.MeasurementFile));
            }

            // Paste the first measurement through the handler found by its attribute.
            var handlerType = typeof(PcPersistencyManager).Assembly.GetTypes().Single(t => t.GetCustomAttributes(typeof(ObberaArchiveNodePasteHandlerAttribute), false)
                .Cast<ObberaArchiveNodePasteHandlerAttribute>().Any(a => a.ProgramType == ProgramType.ComfortSoftware && a.NodeType == NodeType.Measurement));
            // The Single call above throws unless exactly one type in the persistency assembly
            // carries a paste-handler attribute for ComfortSoftware measurements. That type is
            // then built with its parameterless constructor.
            var handler = (IObberaArchiveNodePasteHandler)Activator.CreateInstance(handlerType);
            var pasted = customerData.Children[0];
            // The handler runs on a node already in the archive, and the GUID and file printed
            // next are read after it has run.
            handler.CopyNodeToPc(pasted, description, 1, persistency.BasePath, null, null);
            Console.WriteLine("pasted by {0}: GUID {1}, file {2}", handlerType.Name,
                description.GetStringValue(pasted, StringAttributeType.Guid), description.GetStringValue(pasted, StringAttributeType.MeasurementFile));

            // The Syvevan 558 refrigerant file, from a list image read back from the instrument.
            var names = Const551_558.DefaultRefrigerants.Cast<string>().Take(5).ToArray();
            // Each name takes a 129-byte record after a 4-byte header. Byte 0 holds the count,
            // byte 2 holds 129 (the same as the record stride), and the other header bytes stay
            // zero. With five names the image is 4 + 129 × 5 = 649 bytes. Take(5) gives fewer
            // names when the default list is shorter, and the image shrinks to match.
            var image = new byte[4 + 129 * names.Length];
            image[0] = (byte)names.Length;
            image[2] = 129;
            for (var i = 0; i < names.Length; i++)
            {
                // Name i starts at 4 + 129 × i, so the third name starts at 262. The record bytes
                // after each name stay zero.
                Encoding.ASCII.GetBytes(names[i]).CopyTo(image, 4 + 129 * i);
            }
            var refrigerant = new Refrigerant558();
            refrigerant.Connect();
            refrigerant.RefrigerantList = image;
            var file = Path.Combine(output, "refrigerants558.bin");
            new RefrigerantsBinFile558().Export(file, 558, refrigerant, refrigerant.RefrigerantList);
            // The size shown is that of the file Export wrote, read back from disk.
            Console.WriteLine("refrigerant file {0}: {1} bytes, {2} refrigerants", file, new FileInfo(file).Length, names.Length);
            return 0;
        }
    }
}
