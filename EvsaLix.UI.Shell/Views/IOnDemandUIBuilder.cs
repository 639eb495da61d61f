namespace EvsaLix.UI.Views
{
    /// <summary>
    /// Loads screens into the shell while the program runs (see
    /// <see cref="OnDemandUIBuilder{TAttribute}"/>); the shell attaches it to its ribbon once the
    /// ribbon is built.
    /// </summary>
    public interface IOnDemandUIBuilder
    {
        void AttachToRibbon(IRibbonUIBuilder ribbonUIBuilder);
    }
}
