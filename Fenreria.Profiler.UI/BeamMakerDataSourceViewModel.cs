using EvsaLix.UI;
using EvsaLix.UI.Controllers;
using EvsaLix.UI.Icons;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Profiler.UI;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.ViewModels;
using Fenreria.UI.Client.Views.DataSource;

// The shell's data-source package (026 TypeFinder) reads this: the software camera's tile.
[assembly: DataSourceViewModel(typeof(BeamMakerDataSourceViewModel))]

namespace Fenreria.Profiler.UI
{
    /// <summary>
    /// The tile of the BeamMaker software camera, with its own icon.
    /// </summary>
    [ModelNumber(BeamMakerExtensions.DataSourceName)]
    public class BeamMakerDataSourceViewModel : DataSourceViewModel
    {
        public BeamMakerDataSourceViewModel(IDataSourceController dataSourceController, ILicensingController licensingController)
            : base(dataSourceController, licensingController)
        {
        }

        public override IconDescriptor Icon => DataSourceIcons.BeamMaker;
    }
}
