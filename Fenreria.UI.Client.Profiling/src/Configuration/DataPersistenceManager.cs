/*
 * Saves captured data frames from the frame capture buffer to a file and loads them back into the
 * buffer, along with the broadcast "Data" state and, if requested, the setup. The public Load and
 * Save check a DataPersistenceConfiguration against the buffer and file sizes, store it in
 * _configuration, and then call the two- and three-argument Load and Save overloads. LoadCore and
 * SaveCore read that stored configuration and clear it in a finally block. ConfigureNextLoad sets
 * the configuration for a load started some other way. Both directions share one IPersistSettings
 * instance, which each step points at the target file with Set, and both treat buffer slots as
 * positions that wrap from FrameBufferSize back to 1.
 */
namespace Fenreria.UI.Client.Configuration
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Net.Sockets;
    using System.Runtime.Remoting;
    using EvsaLix;
    using EvsaLix.Configuration;
    using EvsaLix.UI;
    using EvsaLix.UI.Configuration;
    using EvsaLix.UI.UserInput;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.DataSourceManager;
    using Fenreria.Interfaces.Setup;
    using Fenreria.DataSource;
    using Fenreria.Shared;
    using Fenreria.UI.Client.Controllers;

    public class DataPersistenceManager : FileProxy, IDataPersistenceManager
    {
        #region fields
        protected readonly IDataSourceController _dataSourceController;

        protected readonly IStateBroadcaster _stateBroadcaster;

        /// <summary>
        /// Options for the next load or save. When it is null, LoadCore and SaveCore use defaults.
        /// Both methods reset it to null when they finish, even if they fail.
        /// </summary>
        protected DataPersistenceConfiguration _configuration;
        #endregion

        /// <summary>
        /// The file system and the file-operation handler both come from the factory's DataFrame
        /// persistence type. Every other dependency must be non-null, or an ArgumentNullException
        /// is thrown.
        /// </summary>
        public DataPersistenceManager(
            IPersistenceFactory persistenceFactory,
            ISetupPersistenceManager setupPersistenceManager,
            IFrameCaptureController frameCaptureController,
            IPersistSettings persister,
            IDataSourceController dataSourceController,
            IStateBroadcaster stateBroadcaster)
            : base(persistenceFactory.GetFileSystem(PersistenceType.DataFrame), persistenceFactory.GetFileOperationHandler(PersistenceType.DataFrame))
        {
            if (dataSourceController == null)
            {
                throw new ArgumentNullException(nameof(dataSourceController));
            }

            this._dataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));

            this._stateBroadcaster = stateBroadcaster ?? throw new ArgumentNullException(nameof(stateBroadcaster));

            this.SetupPersistenceManager = setupPersistenceManager ?? throw new ArgumentNullException(nameof(setupPersistenceManager));

            this.FrameCaptureController = frameCaptureController ?? throw new ArgumentNullException(nameof(frameCaptureController));

            this.Persister = persister ?? throw new ArgumentNullException(nameof(persister));

            this.DataSourceController = dataSourceController;
        }
        #region properties
        /// <summary>
        /// Shared reader and writer whose target changes with every Set call. DataFrameCount and
        /// DataFrameBufferSize therefore report on whichever file was set last.
        /// </summary>
        protected IPersistSettings Persister { get; set; }

        protected ISetupPersistenceManager SetupPersistenceManager { get; }

        protected IDataSourceController DataSourceController { get; }

        protected IFrameCaptureController FrameCaptureController { get; }
        #endregion

        #region members
        /// <summary>
        /// Gets the dat frame buffer size.
        /// </summary>
        public int DataFrameBufferSize => this.Persister.PersistedFrameBufferSize;

        /// <summary>
        /// Gets the data frame count.
        /// </summary>
        public int DataFrameCount => (int)this.Persister.NumFramesPersisted;

        /// <summary>
        /// Gets or sets the frame save format.
        /// </summary>
        public FrameDataType FrameSaveFormat { get; set; }

        /// <summary>
        /// Configures the next load.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public void ConfigureNextLoad(DataPersistenceConfiguration configuration)
        {
            // Only stored here. The next LoadCore or SaveCore uses it and then resets it to null.
            this._configuration = configuration;
        }

        /// <summary>
        /// Gets the data file details.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>
        /// A <see cref="DataFileDetails" /> instance containing the data file's details.
        /// </returns>
        public DataFileDetails GetDataFileDetails(string file)
        {
            if (!this.FileSystem.File.Exists(file))
            {
                throw new FileNotFoundException();
            }

            // Points the shared persister at the file so its frame count can be read. After this
            // call, DataFrameCount also reports on this file.
            this.Persister.Set(file);
            return new DataFileDetails((int)this.Persister.NumFramesPersisted);
        }

        /// <summary>
        /// Loads the specified file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="progressUpdater">The progress updater.</param>
        public void Load(string file, DataPersistenceConfiguration configuration, IProgressUpdater progressUpdater)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (progressUpdater == null)
            {
                throw new ArgumentNullException(nameof(progressUpdater));
            }

            // These first checks run before the persister is touched, so a configuration that
            // fails them changes nothing.
            if (configuration.FrameStart < 0)
            {
                throw new ArgumentException("The frame start cannot be negative.", "frameStart");
            }

            if (configuration.NumberOfFrames < 0)
            {
                throw new ArgumentException("The number of frames be negative.", "numberOfFrames");
            }

            if (configuration.BufferStart < 0)
            {
                throw new ArgumentException("The buffer start cannot be negative.", "bufferStart");
            }

            // The upper bound is inclusive. With a 100-slot buffer, a BufferStart of 100 passes
            // and the load begins at the last slot.
            if (configuration.BufferStart > this.FrameCaptureController.FrameBufferSize)
            {
                throw new ArgumentException(
                    "The buffer start cannot be greater than the frame buffer size.",
                    "bufferStart");
            }

            // The persister must point at this file before the file-based limits below can compare
            // against its frame count.
            this.Persister.Set(file);
            // A count equal to the number of frames in the file passes. FrameStart may also equal
            // that count, and reading then wraps around to frame 1.
            if (configuration.NumberOfFrames > (int)this.Persister.NumFramesPersisted)
            {
                throw new ArgumentException(
                    "The number of frames cannot be greater then the number of frames in the file.",
                    "numberOfFrames");
            }

            if (configuration.FrameStart > (int)this.Persister.NumFramesPersisted)
            {
                throw new ArgumentException(
                    "The number of frames cannot be greater then the number of frames in the file.",
                    "frameStart");
            }

            // LoadCore reads this value during the Load call that follows.
            this._configuration = configuration;
            this.Load(file, progressUpdater);
        }

        /// <summary>
        /// Saves to file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="progressUpdater">The progress updater.</param>
        public void Save(string file, DataPersistenceConfiguration configuration, IProgressUpdater progressUpdater)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (progressUpdater == null)
            {
                throw new ArgumentNullException(nameof(progressUpdater));
            }

            if (configuration.NumberOfFrames < 0)
            {
                throw new ArgumentException("The number of frames cannot be negative.", "numberOfFrames");
            }

            if (configuration.BufferStart < 0)
            {
                throw new ArgumentException("The buffer start cannot be negative.", "bufferStart");
            }

            if (configuration.BufferStart > this.FrameCaptureController.FrameBufferSize)
            {
                throw new ArgumentException(
                    "The buffer start cannot be greater than the frame buffer size.",
                    "bufferStart");
            }

            // Unlike Load, the frame count is limited by the buffer size, because the frames come
            // from the buffer rather than from a file.
            if (configuration.NumberOfFrames > this.FrameCaptureController.FrameBufferSize)
            {
                throw new ArgumentException(
                    "The number of frames cannot be greater then the number of frames in the buffer.",
                    "numberOfFrames");
            }
            // The Overwrite flag travels as a separate argument, while the rest of the options are
            // read back from _configuration in SaveCore.
            this._configuration = configuration;
            this.Save(file, configuration.Overwrite, progressUpdater);
        }

        /// <summary>
        /// Loads this instance.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="progressUpdater">The progress updater.</param>
        /// <exception cref="WriteProtectionException"></exception>
        protected override void LoadCore(string file, IProgressUpdater progressUpdater)
        {
            try
            {
                // All the steps below, including the frame reads in their own nested context, run
                // inside a loading context from the broadcaster.
                using (this._stateBroadcaster.NewLoadingContext())
                {
                    // Capture is disabled when StopCurrentSource is set, or when
                    // DisconnectCurrentSource is set and the source is capturing. The && binds
                    // tighter than || in this condition.
                    if (this._configuration != null &&
                        (this._configuration.StopCurrentSource ||
                        this._configuration.DisconnectCurrentSource &&
                        this.DataSourceController.CurrentDataSourceStatus == DataSourceStatus.Capturing))
                    {
                        this.DataSourceController.DisableCapture();
                    }

                    if (this._configuration != null && this._configuration.DisconnectCurrentSource && this._dataSourceController.CurrentDataSource != null)
                    {
                        this._dataSourceController.ConnectToDataSource(null);
                    }

                    this.Persister.Set(file);
                    IPersistentStateDictionary state = new PersistentStateDictionary();
                    // A failed read of the data state is not an error. The "Data" state is simply
                    // not broadcast, and frame loading continues.
                    var dataPersisterStatus = this.Persister.ReadData(state);
                    if (dataPersisterStatus == PersisterStatus.NoError)
                    {
                        this._stateBroadcaster.LoadState(state, "Data");
                    }

                    if (this._configuration != null && this._configuration.IncludeSettings)
                    {
                        // Settings are read from the same file through the setup manager, before
                        // the buffer is resized.
                        this.SetupPersistenceManager.Load(file, progressUpdater);
                    }

                    // Without a configuration, the load starts at file frame 1, reads as many
                    // frames as the buffer holds, and writes from buffer slot 1.
                    var frameStart = this._configuration?.FrameStart ?? 1;
                    var numberOfFrames = this._configuration?.NumberOfFrames ?? this.FrameCaptureController.FrameBufferSize;

                    // ResizeBuffer makes the buffer exactly NumberOfFrames long. Otherwise the
                    // count is clipped to the current size, so 500 frames requested into a
                    // 200-slot buffer loads 200.
                    if (this._configuration != null && this._configuration.ResizeBuffer)
                    {
                        this.FrameCaptureController.FrameBufferSize = numberOfFrames;
                    }

                    if (numberOfFrames > this.FrameCaptureController.FrameBufferSize)
                    {
                        numberOfFrames = this.FrameCaptureController.FrameBufferSize;
                    }

                    var bufferStart = this._configuration?.BufferStart ?? 1;
                    // The locked slots are fetched once and compared against the same slot
                    // positions that the load loop will use.
                    var lockedFrames = this.FrameCaptureController.LockedFrames;

                    // This check prevents overwriting of locked frames
                    var checkedLocation = bufferStart;
                    // Walks the slots the load will fill, wrapping from FrameBufferSize back to 1,
                    // so a locked slot aborts the load before any frame is read. With a buffer of
                    // 5 and a start of 4, slots 4, 5, 1 and 2 are checked.
                    for (var index = 0; index < numberOfFrames; index++)
                    {
                        if (lockedFrames.Contains(checkedLocation))
                        {
                            throw new WriteProtectionException(string.Format(SPResource.FrameWriteProtectedFormatMessage, checkedLocation));
                        }

                        if (checkedLocation == this.FrameCaptureController.FrameBufferSize)
                        {
                            checkedLocation = 0;
                        }

                        checkedLocation++;
                    }

                    // A frame count of zero skips frame reading entirely. The state, settings and
                    // buffer resizing above still take effect.
                    if (numberOfFrames > 0)
                    {
                        this.Persister.Set(file);
                        using (this._stateBroadcaster.NewLoadingContext())
                        {
                            progressUpdater.ProgressMessage = SPResource.LoadingDataFramesMessage;
                            progressUpdater.Indeterminate = false;
                            // Buffer slots and file frame numbers advance together but wrap
                            // independently of each other.
                            var bufferLocation = bufferStart;
                            var frameNumber = frameStart;
                            for (var index = 0; index < numberOfFrames; index++)
                            {
                                // Returns the buffer frame at this slot, which then receives the
                                // state read from the file. A null here aborts the load.
                                var frame = this.FrameCaptureController.GetFrameFromBufferForLoad(bufferLocation);
                                if (frame == null)
                                {
                                    throw new InvalidOperationException("internal frame buffer returned null for location to store loading frame");
                                }

                                IPersistentStateDictionary frameState = new PersistentStateDictionary();
                                // A status that maps to an exception stops the load partway
                                // through. Frames already read stay in the buffer.
                                var frameStatus = this.Persister.ReadFrame(Convert.ToUInt64(frameNumber), frameState);
                                var exception = PersistenceException.GetException(frameStatus);
                                if (exception != null)
                                {
                                    throw exception;
                                }

                                frame.SetState(frameState);
                                // Each buffer frame keeps its file frame number as its sequence
                                // ID. A load starting at frame 7 therefore yields IDs 7, 8, and so
                                // on until the wrap.
                                frame.SequenceID = Convert.ToUInt64(frameNumber);
                                if (bufferLocation == this.FrameCaptureController.FrameBufferSize)
                                {
                                    bufferLocation = 0;
                                }

                                // Frame numbers wrap as well. With 10 frames in the file and
                                // FrameStart 9, reading 4 frames takes frames 9, 10, 1 and 2.
                                if (frameNumber == (int)this.Persister.NumFramesPersisted)
                                {
                                    frameNumber = 0;
                                }

                                // Counts completed frames over the total, so progress reaches 1.0
                                // after the last frame.
                                progressUpdater.Progress = (index + 1) / (double)numberOfFrames;
                                bufferLocation++;
                                frameNumber++;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Cleared even when loading throws, so a later load without ConfigureNextLoad
                // falls back to the defaults instead of reusing these options.
                this._configuration = null;
            }
        }

        /// <summary>
        /// Saves to file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        /// <param name="progressUpdater">The progress updater.</param>
        protected override void SaveCore(string file, bool overwrite, IProgressUpdater progressUpdater)
        {
            try
            {
                using (this._stateBroadcaster.NewStoringContext())
                {
                    // Saving always disables an active capture first. Loading does this only when
                    // the configuration asks for it.
                    if (this.DataSourceController.CurrentDataSourceStatus == DataSourceStatus.Capturing)
                    {
                        this.DataSourceController.DisableCapture();
                    }

                    // The setup is written first when the file exists and overwrite is set, or
                    // when the file does not exist. An existing file without overwrite keeps its
                    // setup, and the new frames are keyed after its existing count.
                    if (this.FileSystem.File.Exists(file) & overwrite)
                    {
                        this.SetupPersistenceManager.Save(file, true, progressUpdater);
                    }

                    if (!this.FileSystem.File.Exists(file))
                    {
                        this.SetupPersistenceManager.Save(file, true, progressUpdater);
                    }

                    this.Persister.Set(file);
                    // Saved frames are numbered after those already in the file. With 20 existing
                    // frames, the first saved frame gets the key "21".
                    var currentSequenceId = this.DataFrameCount;
                    // Without a configuration, the save starts at the capture controller's current
                    // frame and covers the whole buffer.
                    var bufferStart = this._configuration?.BufferStart ?? this.FrameCaptureController.CurrentFrameNumber;
                    var numberOfFrames = this._configuration?.NumberOfFrames ?? this.FrameCaptureController.FrameBufferSize;
                    // A format given in the configuration takes precedence over the
                    // FrameSaveFormat property.
                    var frameSaveFormat = this._configuration?.FrameSaveFormat ?? this.FrameSaveFormat;
                    if (numberOfFrames > this.FrameCaptureController.FrameBufferSize)
                    {
                        numberOfFrames = this.FrameCaptureController.FrameBufferSize;
                    }

                    IPersistentStateDictionary stateData = new PersistentStateDictionary();
                    // The broadcast "Data" state is written once per save, before any frame is
                    // written.
                    this._stateBroadcaster.StoreState(stateData, "Data");
                    this.Persister.WriteData(stateData);

                    progressUpdater.ProgressMessage = SPResource.SavingDataFrames;
                    progressUpdater.Indeterminate = false;
                    var startingBufferLocation = bufferStart;
                    var currentPersistedSequenceId = (currentSequenceId + 1);

                    for (var index = 0; index < numberOfFrames; index++)
                    {
                        IPersistentStateDictionary frame = new PersistentStateDictionary();
                        var step = this.FrameCaptureController.GetFrameFromBuffer(startingBufferLocation);
                        // Frames that fail ShouldSaveFrame are skipped without using up a key, so
                        // the keys stay consecutive. Progress is also updated only for saved
                        // frames.
                        if (step != null && ShouldSaveFrame(step))
                        {
                            var frameObject = step as Frame;
                            if (frameObject != null)
                            {
                                // Only concrete Frame instances receive the storage format. Other
                                // IFrame implementations are saved with whatever format they
                                // already have.
                                frameObject.FrameDataStorageType = frameSaveFormat;
                            }

                            var state = step.GetState();
                            frame[currentPersistedSequenceId.ToString(CultureInfo.InvariantCulture)] = state;
                            // Each frame is written as a one-entry dictionary whose key is the
                            // sequence number formatted with the invariant culture.
                            var frameStatus = this.Persister.WriteFrame(frame);
                            var exception = PersistenceException.GetException(frameStatus);
                            if (exception != null)
                            {
                                throw exception;
                            }

                            progressUpdater.Progress = (index + 1) / (double)numberOfFrames;
                            // Advances only after a successful write, so the next saved frame
                            // takes the next number.
                            currentPersistedSequenceId++;
                        }
                        // The buffer wraps after its last slot whether or not that frame was saved.
                        if (startingBufferLocation == this.FrameCaptureController.FrameBufferSize)
                        {
                            startingBufferLocation = 0;
                        }
                        startingBufferLocation++;
                    }
                }
            }
            finally
            {
                // As in LoadCore, the options are cleared even when the save fails.
                this._configuration = null;
            }
        }

        /// <summary>
        /// Overridable filter. By default, only frames that have data and a non-zero allocated
        /// width and height are saved.
        /// </summary>
        protected virtual bool ShouldSaveFrame(IFrame frame)
        {
            return frame.HasData && frame.AllocatedWidth > 0 && frame.AllocatedHeight > 0;
        }
        #endregion
    }
}
