/*
 * Loads and unloads the on-demand UI screens that belong to the selected raw data source. It also
 * locks or unlocks them as the licence changes. Each selection unloads the current screens and
 * runs the data source's load tasks. Then it loads the loaders whose attribute matches the new
 * source, and IncludeLoader does that filtering. After each load, AfterLoad locks the new screens
 * if the product is unlicensed. Lock and unlock walk every loader and wait for the work to finish.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvsaLix.Extensions;
using EvsaLix.UI.Controllers;
using EvsaLix.UI.Views;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Controllers;

#pragma warning disable 1591

namespace Fenreria.UI.Client.Views.DataSource
{
    public class DataSourceUIBuilder : OnDemandUIBuilder<DataSourceUILoaderAttribute>
    {
        private readonly IDataSourceController _dataSourceController;
        private readonly IDataSourceTaskFactory _dataSourceTaskFactory;
        private readonly ILicensingController _licensingController;

        /// <summary>
        /// Loads the screens of each data source as it is selected (one selection after the
        /// other), and locks or unlocks them as the licence changes.
        /// </summary>
        public DataSourceUIBuilder(IDataSourceController dataSourceController, IDataSourceTaskFactory dataSourceTaskFactory, ILicensingController licensingController)
        {
            _dataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));
            _dataSourceTaskFactory = dataSourceTaskFactory ?? throw new ArgumentNullException(nameof(dataSourceTaskFactory));
            _licensingController = licensingController ?? throw new ArgumentNullException(nameof(licensingController));
            // FromAsync defers each load until it is its turn, and Concat runs them one after
            // another. A new selection's unload therefore never overlaps the previous load.
            _dataSourceController.DataSourceSelected
                .Select(ds => Observable.FromAsync(() => LoadUIForDataSource(ds)))
                .Concat()
                .Subscribe();
            _licensingController.LicenseChange.Subscribe(_ =>
            {
                // IsLicensed may return null; in that case the UI is neither locked nor unlocked.
                bool? licensed = _licensingController.IsLicensed();
                if (licensed == true)
                {
                    UnlockUI();
                }
                else if (licensed == false)
                {
                    LockUI();
                }
            });
        }

        protected override void AfterLoad()
        {
            base.AfterLoad();
            // Screens loaded while the licence is explicitly false start locked. A null licence
            // state leaves them as loaded.
            if (_licensingController.IsLicensed() == false)
            {
                LockUI();
            }
        }

        protected override bool IncludeLoader(DataSourceUILoaderAttribute attribute)
        {
            IRawDataSource rawDataSource = _dataSourceController.RawDataSourceTrunk.GetInterface<IRawDataSource>(RawDataSourceInterfaces.RawDataSource.ToString());
            return attribute.Matches(rawDataSource);
        }

        private async Task LoadUIForDataSource(Interfaces.DataSource.IDSInfo dataSource)
        {
            // Unloading happens first, so a null selection or a missing trunk leaves no screens at
            // all.
            await Unload().ConfigureAwait(false);

            if (dataSource == null || _dataSourceController.RawDataSourceTrunk == null)
            {
                return;
            }

            IRawDataSource rawDataSource = _dataSourceController.RawDataSourceTrunk.GetInterface<IRawDataSource>(RawDataSourceInterfaces.RawDataSource.ToString());
            IReadOnlyList<IDataSourceLoadTask> tasks = _dataSourceTaskFactory.GetTasks(rawDataSource);
            foreach (IDataSourceLoadTask task in tasks)
            {
                // Each task runs synchronously, in list order, before any loader is loaded.
                task.Run();
            }

            await Load().ConfigureAwait(false);
        }

        private void LockUI()
        {
            // RunSync blocks the caller until every loader has been disabled and then hidden, one
            // loader at a time.
            AsyncHelper.RunSync(async () => await WithEachLoader(async l =>
            {
                await l.Disable();
                await l.Hide();
            }));
        }

        private void UnlockUI()
        {
            AsyncHelper.RunSync(async () => await WithEachLoader(async l =>
            {
                await l.Enable();
                await l.Show();
            }));
        }
    }
}
