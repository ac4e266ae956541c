namespace Obbera.Application.EasyKool3
{
    using Obbera.Application.Interfaces;

    /// <summary>
    /// The configuration of the EasyKool 3 application, shared by the whole container.
    /// </summary>
    public class ApplicationConfigEasyKool3 : IApplicationConfig
    {
    }
}
