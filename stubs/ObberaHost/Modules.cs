// Stand-in for the host program that loads the measurement-archive plug-ins: the interfaces its
// modules and application implement, with only the members the plug-ins and the host call.
using System.Resources;
using Obbera.BusinessObjects.Archive.Interfaces;
using Obbera.Framework.Archive.BL.Interfaces;

namespace Obbera.Modules.Interfaces
{
    public interface IExplorer
    {
        IObberaArchiveTreeDescription ExplorerDescription { get; }
    }

    public interface IArchiveExplorer
    {
        IExplorer PcExplorer { get; }
    }

    public interface IMeasurementImport
    {
        ResourceManager ResourceManager { get; set; }
        IArchiveExplorer ArchiveExplorer { get; set; }
        string MeasurementExtension { get; }
        string ImportFilter { get; }
        void Import(IArchiveNode node, string[] fileNames);
    }

    /// <summary>A page of the host's main window.</summary>
    public interface IObberaPage
    {
    }
}

namespace Obbera.Application.Interfaces
{
    /// <summary>The configuration of one application of the host.</summary>
    public interface IApplicationConfig
    {
    }
}
