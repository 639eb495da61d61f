namespace EvsaLix.UI.Views
{
    /// <summary>
    /// Gives the tool tip of a ribbon element by its key; null when there is none.
    /// </summary>
    public interface IToolTipBuilder
    {
        ContextualToolTip BuildToolTip(string key);
    }
}
