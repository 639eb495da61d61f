namespace EvsaLix.UI
{
    /// <summary>
    /// Something that does its work only while subscribed, subscribed and unsubscribed by blocking
    /// calls.
    /// </summary>
    public interface ISubscribable
    {
        void Subscribe();

        void Unsubscribe();
    }
}
