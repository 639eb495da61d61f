namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// Whether setting a property to the value it already has raises a change.
    /// </summary>
    public enum PropertyUpdateOption
    {
        SuppressOnEqualValues,
        Force
    }
}
