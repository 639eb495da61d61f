using Fenreria.Interfaces.DataServer;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// The way to the console service, the data server that holds the cameras.
    /// </summary>
    public interface IConsoleChannel
    {
        IDataServer DataServer { get; }
    }
}
