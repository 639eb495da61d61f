// Stands in for DevExpress.Xpf.Charts.ElementSelectionMode: how many chart elements a click selects
// (005's caustic chart turns selection on and off).
namespace DevExpress.Xpf.Charts
{
    public enum ElementSelectionMode
    {
        None,
        Single
    }
}
