namespace EvsaLix.Configuration
{
    /// <summary>
    /// An object whose settings can be taken out as a state dictionary and put back later.
    /// </summary>
    public interface IPersistent
    {
        IPersistentStateDictionary GetState();

        void SetState(IPersistentStateDictionary state);
    }
}
