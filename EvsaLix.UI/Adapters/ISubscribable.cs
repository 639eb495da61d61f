namespace EvsaLix.UI.Adapters
{
    /// <summary>
    /// Something that can be switched on and off by a caller that cannot await, such as a view;
    /// the calls return once the subscription has changed.
    /// </summary>
    public interface ISubscribable
    {
        void Subscribe();

        void Unsubscribe();
    }
}
