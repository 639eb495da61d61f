namespace Fenreria.TreePattern.Interfaces
{
    /// <summary>
    /// A node of the logic tree: interfaces by key, and change callbacks for its services.
    /// </summary>
    public interface ICoreLogicTrunk : ISupportInterfaceX, ISupportServerChange
    {
    }
}
