/*
 * Builds a data source view model from the given data source info.
 */
using Fenreria.Interfaces.DataSource;
using Fenreria.UI.Client.ViewModels;

namespace Fenreria.UI.Client.ViewModels
{
    public interface IDataSourceViewModelFactory
    {
        DataSourceViewModel GetViewModel(IDSInfo dsInfo);
    }  
}
