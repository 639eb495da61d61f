using System;
using System.Collections.Generic;
using EvsaLix.Composition;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Fenreria.UI.Client.Configuration;
using SimpleInjector;

namespace Fenreria.UI.Shell.Composition
{
    // The other part of 026's PersistencePackage<T>.PersistenceFactory (Fenreria.UI.Shell.Composition/src/PersistencePackage.cs):
    // the constructor that makes the producers the getters use. 026's project compiles this file.
    public partial class PersistencePackage<T>
    {
        internal partial class PersistenceFactory
        {
            /// <summary>
            /// Makes one singleton producer of each piece per kind of file: the data handler serves
            /// the profiling and data frame files, the playback handler the playback files and the
            /// setup handler the setup files; the data files share the data persistence manager
            /// and one tracker of the recent data files, the setup files use the setup persistence
            /// manager and the setup tracker. Snapshots have none.
            /// </summary>
            public PersistenceFactory(CompositionGraph graph, Type dataHandlerType, Type setupHandlerType, Type playbackHandlerType)
            {
                var fileSystem = Lifestyle.Singleton.CreateProducer<IFileSystem>(() => System.IO.FileSystem.Default, graph);
                var dataHandler = Lifestyle.Singleton.CreateProducer(typeof(IFileOperationHandler), dataHandlerType, graph);
                var setupHandler = Lifestyle.Singleton.CreateProducer(typeof(IFileOperationHandler), setupHandlerType, graph);
                var playbackHandler = Lifestyle.Singleton.CreateProducer(typeof(IFileOperationHandler), playbackHandlerType, graph);
                var dataProxy = Lifestyle.Singleton.CreateProducer<IFileProxy>(() => graph.GetInstance<IDataPersistenceManager>(), graph);
                var setupProxy = Lifestyle.Singleton.CreateProducer<IFileProxy>(() => graph.GetInstance<ISetupPersistenceManager>(), graph);
                var dataTracker = Lifestyle.Singleton.CreateProducer<IFileTracker>(
                    () => new FileTracker(graph.GetInstance<IDataPersistenceManager>(), graph.GetInstance<IPersisterSelector>(), RECENT_DATA_FILES_KEY),
                    graph);
                var setupTracker = Lifestyle.Singleton.CreateProducer<IFileTracker>(() => graph.GetInstance<ISetupTracker>(), graph);

                _fileSystemProducers = new Dictionary<PersistenceType, InstanceProducer>
                {
                    [PersistenceType.Setup] = fileSystem,
                    [PersistenceType.Profiling] = fileSystem,
                    [PersistenceType.DataFrame] = fileSystem,
                    [PersistenceType.Playback] = fileSystem,
                };
                _fileOperationProducers = new Dictionary<PersistenceType, InstanceProducer>
                {
                    [PersistenceType.Setup] = setupHandler,
                    [PersistenceType.Profiling] = dataHandler,
                    [PersistenceType.DataFrame] = dataHandler,
                    [PersistenceType.Playback] = playbackHandler,
                };
                _fileProxyProducers = new Dictionary<PersistenceType, InstanceProducer>
                {
                    [PersistenceType.Setup] = setupProxy,
                    [PersistenceType.Profiling] = dataProxy,
                    [PersistenceType.DataFrame] = dataProxy,
                    [PersistenceType.Playback] = dataProxy,
                };
                _fileTrackerProducers = new Dictionary<PersistenceType, InstanceProducer>
                {
                    [PersistenceType.Setup] = setupTracker,
                    [PersistenceType.Profiling] = dataTracker,
                    [PersistenceType.DataFrame] = dataTracker,
                    [PersistenceType.Playback] = dataTracker,
                };
            }
        }
    }
}
