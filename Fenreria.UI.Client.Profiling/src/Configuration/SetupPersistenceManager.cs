/*
 * Saves the broadcast "Setup" state to files and loads it back, and separately keeps
 * per-data-source state stored against the data source itself. Subscriptions made in the
 * constructor save the outgoing source's state while a new source is being selected, and restore
 * the incoming source's state once it has been selected. A file load also ends by restoring the
 * current source's state. The _gate lock keeps these per-source reads and writes from overlapping.
 * Per-source saving is skipped while a file save or load is under way, and restoring is skipped
 * while a file save is under way.
 */
namespace Fenreria.UI.Client.Configuration
{
    using System;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using EvsaLix;
    using EvsaLix.Configuration;
    using EvsaLix.UI;
    using EvsaLix.UI.Configuration;
    using EvsaLix.UI.UserInput;
    using Fenreria.Interfaces.DataSource;
    using Fenreria.Interfaces.Setup;
    using Fenreria.UI.Client.Controllers;

    public class SetupPersistenceManager : FileProxy, ISetupPersistenceManager
    {
        readonly object _gate = new object();

        public SetupPersistenceManager(
            IPersistenceFactory persistenceFactory,
            IPersistSettings persister,
            IDataSourceController dataSourceController,
            IStateBroadcaster stateBroadcaster)
            : base(
                  persistenceFactory.GetFileSystem(PersistenceType.Setup),
                  persistenceFactory.GetFileOperationHandler(PersistenceType.Setup))
        {
            Persister = persister ?? throw new ArgumentNullException(nameof(persister));
            DataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));
            StateBroadcaster = stateBroadcaster ?? throw new ArgumentNullException(nameof(stateBroadcaster));

            // The subscriptions are handed to AddDisposable. The payload of the selecting event is
            // ignored.
            AddDisposable(
                DataSourceController.DataSourceSelecting
                    .Subscribe(_ => HandleChangingDatasource()));

            AddDisposable(
                DataSourceController.DataSourceSelected
                    .Subscribe(HandleChangedDatasource));
        }
        #region properties
        public IPersistSettings Persister { get; set; }

        public IStateBroadcaster StateBroadcaster { get; }

        public IDataSourceController DataSourceController { get; }
        #endregion

        /// <summary>
        /// An empty name or an unreadable file counts as different. Otherwise, the file's setup is
        /// compared with a fresh snapshot of the current "Setup" state using the dictionary's
        /// Equals.
        /// </summary>
        public bool SetupDiffersFrom(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return true;
            }

            IPersistentStateDictionary fileState = new PersistentStateDictionary();

            Persister.Set(file);
            if (Persister.ReadSetup(fileState) != PersisterStatus.NoError)
            {
                return true;
            }

            IPersistentStateDictionary currentState = new PersistentStateDictionary();
            StateBroadcaster.StoreState(currentState, "Setup");

            var result = !fileState.Equals(currentState);

            return result;
        }

        public void SaveDataSourceState()
        {
            lock (_gate)
            {
                // Nothing is stored during a file save or load, or when no source is connected.
                if (IsSaving || IsLoading || DataSourceController.CurrentDataSource == null)
                {
                    return;
                }

                // A null result means the trunk could not be read. An empty or partial dictionary
                // is still written.
                var saveState = GetDataSourceStateToSave();
                if (saveState == null)
                {
                    return;
                }

                // Per-source state is stored by pointing the persister at the current data source
                // rather than at a file.
                Persister.Set(DataSourceController.CurrentDataSource);
                Persister.WriteSetup(saveState);
            }
        }

        protected virtual IPersistentStateDictionary GetDataSourceStateToSave()
        {
            IPersistent source;
            try
            {
                // Reading the trunk may throw. Any exception here returns null, which skips saving
                // entirely.
                source = DataSourceController.RawDataSourceTrunk as IPersistent;
            }
            catch (Exception)
            {
                return null;
            }

            var stateToPersit = new PersistentStateDictionary();
            var dataSourceState = new PersistentStateDictionary();
            // A remoting or socket failure while gathering state returns whatever was added before
            // it, possibly nothing. Other exceptions propagate.
            try
            {
                StateBroadcaster.StoreState(dataSourceState, "DataSource");

                if (source != null)
                {
                    // The source's own state is stored under the CameraState key, apart from the
                    // broadcast "DataSource" category.
                    stateToPersit.Add(IsoStoreState.CameraState.ToString(), source.GetState());
                }

                stateToPersit.Add("DataSource", dataSourceState);
            }

            catch (System.Runtime.Remoting.RemotingException)
            {
                // Nothing to do here
            }
            catch (System.Net.Sockets.SocketException)
            {
                // Nothing to do here
            }
            return stateToPersit;
        }

        protected virtual IPersistentStateDictionary GetSavedDataSourceState(IDSInfo dataSource)
        {
            Persister.Set(dataSource);
            IPersistentStateDictionary dataSourceState = new PersistentStateDictionary();
            // A failed read returns null, which makes RestoreDataSourceState do nothing.
            if (Persister.ReadSetup(dataSourceState) == PersisterStatus.NoError)
            {
                return dataSourceState;
            }

            return null;
        }

        protected virtual IPersistentStateDictionary GetSavedState(string file)
        {
            // Unlike the per-source read, a failed read of a setup file throws.
            Persister.Set(file);
            IPersistentStateDictionary state = new PersistentStateDictionary();
            var status = Persister.ReadSetup(state);
            var exception = PersistenceException.GetException(status);
            if (exception != null)
            {
                throw exception;
            }

            return state;
        }

        protected virtual IPersistentStateDictionary GetStateToSave()
        {
            IPersistentStateDictionary state = new PersistentStateDictionary();
            StateBroadcaster.StoreState(state, "Setup");
            return state;
        }

        protected override void LoadCore(string file, IProgressUpdater progressUpdater)
        {
            IPersistentStateDictionary state = GetSavedState(file);
            // The progress updater is optional here and is only updated when one is supplied.
            if (progressUpdater != null)
            {
                progressUpdater.Indeterminate = true;
                progressUpdater.ProgressMessage = SPResource.LoadingSetupMessage;
            }

            // Listeners can veto the load before any state is applied. The first reported error,
            // or a generic message, becomes the PersistenceException text.
            var request = StateBroadcaster.RequestLoad(state);

            if (request.CancelLoad)
            {
                var stringMessage = request.Errors.Count > 0 ? request.Errors[0] : SPResource.ErrorWhileLoadingSetupMessage;

                throw new PersistenceException(PersisterStatus.FileBased_Core_GenericError, stringMessage);
            }

            StateBroadcaster.LoadState(state, "Setup");

            // Runs after the setup has been applied, so the current source's saved values take
            // effect last.
            RestoreDataSourceState();
        }

        protected void RestoreDataSourceState()
        {
            if (DataSourceController.CurrentDataSource == null)
            {
                return;
            }

            IPersistentStateDictionary dataSourceState;
            // Only the lookup is locked. The state is applied below, outside the lock.
            lock (_gate)
            {
                if (IsSaving)
                {
                    return;
                }

                dataSourceState = GetSavedDataSourceState(DataSourceController.CurrentDataSource);
                if (dataSourceState == null)
                {
                    return;
                }
            }

            // Camera state is applied only when the trunk implements IPersistent and the stored
            // entry is a dictionary.
            if (dataSourceState.ContainsKey(IsoStoreState.CameraState.ToString()))
            {
                if (DataSourceController.RawDataSourceTrunk is IPersistent source)
                {
                    var cameraState = dataSourceState[IsoStoreState.CameraState.ToString()] as IPersistentStateDictionary;
                    if (cameraState != null)
                    {
                        source.SetState(cameraState);
                    }
                }
            }

            if (dataSourceState.ContainsKey("DataSource"))
            {
                if (dataSourceState["DataSource"] is IPersistentStateDictionary state)
                {
                    StateBroadcaster.LoadState(state, "DataSource");
                }
            }
        }

        protected override void SaveCore(string file, bool overwrite, IProgressUpdater progressUpdater)
        {
            IPersistentStateDictionary state = GetStateToSave();
            // Only an override of GetStateToSave can return null, and a null skips writing.
            if (state == null)
            {
                return;
            }

            Persister.Set(file);

            // A failed write throws the exception mapped from the returned status.
            var status = Persister.WriteSetup(state);
            var exception = PersistenceException.GetException(status);
            if (exception != null)
            {
                throw exception;
            }
        }

        void HandleChangedDatasource(IDSInfo dataSource)
        {
            RestoreDataSourceState();
        }

        void HandleChangingDatasource()
        {
            SaveDataSourceState();
        }
    }
}
