/*
 * Two outcomes for a data source toggle: continue or cancel.
 */
namespace Fenreria.UI.Client.ViewModels
{
    public enum DataSourceToggleBehavior
    {
        Continue,
        Cancel,
    }

}
