namespace Fenreria.Shared
{
    /// <summary>
    /// The process-level services a program's trunk offers under "PROCESS"; these parts only
    /// register it.
    /// </summary>
    public class ProcessAPI
    {
    }
}
