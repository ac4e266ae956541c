using Obbera.Modules.Interfaces;

namespace Obbera.Modules.Refrigerants.Module
{
    /// <summary>
    /// The refrigerant consumption page, over the archive of the explorer it is given.
    /// </summary>
    public class RefrigerantConsumptionViewModel : IObberaPage
    {
        private readonly IArchiveExplorer _explorer;

        public RefrigerantConsumptionViewModel(IArchiveExplorer explorer)
        {
            _explorer = explorer;
        }
    }
}
