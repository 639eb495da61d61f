namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// A line of pixels read one after the other: each call returns the next pixel's value.
    /// </summary>
    public interface IScanLine : ILineDef
    {
        int Count { get; }

        int GetValueAndAdvance();
    }
}
