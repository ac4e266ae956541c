using Obbera.Modules.Interfaces;

namespace Obbera.Modules.Refrigerants.Module
{
    /// <summary>
    /// The refrigerant stock list page.
    /// </summary>
    public class RefrigerantStockListViewModel : IObberaPage
    {
    }
}
