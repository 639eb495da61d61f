namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// A settings state that is stored as soon as it changes, such as the application settings.
    /// </summary>
    public interface IDirectState : ISubscribableState
    {
    }
}
