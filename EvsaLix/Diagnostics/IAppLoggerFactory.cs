namespace EvsaLix.Diagnostics
{
    /// <summary>
    /// Makes the application's loggers, one per category.
    /// </summary>
    public interface IAppLoggerFactory
    {
        IAppLogger CreateLogger<T>();
    }
}
