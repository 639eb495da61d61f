namespace Fenreria.Shared
{
    /// <summary>
    /// The program's logger factory as the trunk hands it to its services (key
    /// "IAppLoggerFactory"); these parts only register it.
    /// </summary>
    public class AppLoggerFactoryWrapper
    {
    }
}
