namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Keys of a program's saved result engine state: Setting holds the engine's settings nodes.
    /// </summary>
    public enum ResultPersistentState
    {
        Setting,
    }
}
