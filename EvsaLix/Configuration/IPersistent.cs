namespace EvsaLix.Configuration
{
    /// <summary>
    /// Something whose state is saved and restored.
    /// </summary>
    public interface IPersistent
    {
        IPersistentStateDictionary GetState();

        void SetState(IPersistentStateDictionary state);
    }
}
