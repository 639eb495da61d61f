namespace BeamPeek.UI.ViewModels
{
    using EvsaLix.UI;
    using EvsaLix.UI.Controllers;
    using EvsaLix.UI.Icons;
    using Fenreria.UI.Client;
    using Fenreria.UI.Client.Controllers;
    using Fenreria.UI.Client.ViewModels;
    using Fenreria.UI.Client.Views.DataSource;

    /// <summary>
    /// View Model for the BeamMaker data source
    /// </summary>
    [ModelNumber("BeamMaker")]
    public class BeamMakerDataSourceViewModel : DataSourceViewModel
    {
        /// <summary>
        /// Creates the BeamMaker data source View Model
        /// </summary>
        /// <param name="dataSourceController">DataSource Controller</param>
        /// <param name="licensingController">Licensing Controller</param>
        public BeamMakerDataSourceViewModel(IDataSourceController dataSourceController, ILicensingController licensingController)
            : base(dataSourceController, licensingController)
        {
        }

        /// <summary>
        /// Gets the BeamMaker data source icon
        /// </summary>
        public override IconDescriptor Icon => DataSourceIcons.BeamMaker;

        /// <summary>
        /// Description
        /// </summary>
        public override string Description => string.Empty;
    }
}
