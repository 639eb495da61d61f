namespace EvsaLix.Application
{
    /// <summary>
    /// Adapts itself (hides results, switches options) to the application it runs in; called once
    /// after construction.
    /// </summary>
    public interface IApplicationConfigurable
    {
        void Configure(ApplicationTypes application);
    }
}
