using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using EvsaLix.Extensions;
using EvsaLix.UI.ViewModels;
using Fenreria.Interfaces.DataSource;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.ViewModels;

namespace Fenreria.Profiler.UI
{
    /// <summary>
    /// The tiles of the data sources the controller lists, one each from the data-source view
    /// model factory (so a model with a tile of its own gets it). They follow the list: a source
    /// still listed keeps its tile, a new one gets one (at the end), a gone one's tile is disposed.
    /// Made, they ask for the list, so the cameras are listed whatever the start's arguments.
    /// </summary>
    public class DataSourceTilesViewModel : ViewModelBase
    {
        private readonly IDataSourceViewModelFactory _factory;

        public DataSourceTilesViewModel(IDataSourceController dataSourceController, IDataSourceViewModelFactory factory)
        {
            if (dataSourceController == null)
            {
                throw new ArgumentNullException(nameof(dataSourceController));
            }

            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
            dataSourceController.AvailableDataSourcesChange
                .Where(sources => sources != null)
                .ObserveOnUIScheduler()
                .Subscribe(UpdateTiles)
                .DisposeWith(this);
            dataSourceController.RefreshDataSources();
        }

        public ObservableCollection<DataSourceViewModel> Tiles { get; } = new ObservableCollection<DataSourceViewModel>();

        private void UpdateTiles(IReadOnlyList<IDSInfo> sources)
        {
            foreach (var gone in Tiles.Where(t => !sources.Contains(t.DataSourceInfo)).ToList())
            {
                Tiles.Remove(gone);
                gone.Dispose();
            }

            foreach (var source in sources.Where(s => Tiles.All(t => !Equals(t.DataSourceInfo, s))))
            {
                var tile = _factory.GetViewModel(source);
                if (tile != null)
                {
                    Tiles.Add(tile.DisposeWith(this));
                }
            }
        }
    }
}
