/*
 * Registers the data and setup persistence managers, the setup tracker type T and the persistence
 * view models, then publishes an IPersistenceFactory built from three file operation handler
 * types. The Set methods only record types in fields, so they must be called before Compose reads
 * them. The two persistence manager types have defaults, but the three handler types do not, and
 * Compose throws if any of them is still null. PersistenceFactory hands out file systems, proxies,
 * trackers and operation handlers per PersistenceType from dictionaries of instance producers.
 * Configure does nothing.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Composition;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Microsoft.Extensions.Configuration;
using SimpleInjector;
using Fenreria.UI.Client.Configuration;
using Fenreria.UI.Client.ViewModels;

namespace Fenreria.UI.Shell.Composition
{
    public partial class PersistencePackage<T> : ICompositionSource where T : class, ISetupTracker
    {
        /// <summary>
        /// These defaults apply when SetDataPersistenceManagerType or
        /// SetSetupPersistenceManagerType is never called; the handler fields below start as null.
        /// </summary>
        private Type _dataPersistenceType = typeof(DataPersistenceManager);
        private Type _dataHandlerType;
        private Type _playbackHandlerType;
        private Type _setupPersistenceType = typeof(SetupPersistenceManager);
        private Type _setupHandlerType;

        public void Configure(CompositionGraph compositionGraph, IConfiguration configuration)
        {
        }

        public void Compose(CompositionGraph compositionGraph, IConfiguration configuration)
        {
            compositionGraph.Register(typeof(IDataPersistenceManager), _dataPersistenceType, Lifestyle.Singleton);
            compositionGraph.Register(typeof(ISetupPersistenceManager), _setupPersistenceType, Lifestyle.Singleton);
            // T is registered as the ISetupTracker implementation and, further down, under its own
            // type as well, both with the singleton lifestyle.
            compositionGraph.Register<ISetupTracker, T>(Lifestyle.Singleton);
            compositionGraph.Register<DataPersistenceViewModel>(Lifestyle.Singleton);
            compositionGraph.Register<SetupPersistenceViewModel>(Lifestyle.Singleton);
            compositionGraph.RegisterSingleton<T>();
            // These checks run after the registrations above, so a missing handler type throws
            // while those registrations are already in the graph.
            if (_dataHandlerType == null)
            {
                throw new InvalidOperationException("A data file operation handler type was not specified.");
            }

            if (_setupHandlerType == null)
            {
                throw new InvalidOperationException("A setup file operation handler type was not specified.");
            }

            if (_playbackHandlerType == null)
            {
                throw new InvalidOperationException("A data file playback operation handler type was not specified.");
            }

            // The factory is created once and registered as an instance, so every consumer of
            // IPersistenceFactory receives this same object.
            var factory = new PersistenceFactory(compositionGraph, _dataHandlerType, _setupHandlerType, _playbackHandlerType);
            compositionGraph.RegisterInstance<IPersistenceFactory>(factory);
        }

        public void SetDataOperationHandler<TM>() where TM : class, IFileOperationHandler
        {
            _dataHandlerType = typeof(TM);
        }

        public void SetDataPersistenceManagerType<TM>() where TM : class, IDataPersistenceManager
        {
            _dataPersistenceType = typeof(TM);
        }

        public void SetPlaybackOperationHandler<TM>() where TM : class, IFileOperationHandler
        {
            _playbackHandlerType = typeof(TM);
        }

        public void SetSetupOperationHandler<TM>() where TM : class, IFileOperationHandler
        {
            _setupHandlerType = typeof(TM);
        }

        public void SetSetupPersistenceManagerType<TM>() where TM : class, ISetupPersistenceManager
        {
            _setupPersistenceType = typeof(TM);
        }

        internal partial class PersistenceFactory : IPersistenceFactory
        {
            private const string RECENT_DATA_FILES_KEY = "RecentDataFiles";
            private const string RECENT_SETUP_FILES_KEY = "RecentSetupFiles";
            private readonly Dictionary<PersistenceType, SimpleInjector.InstanceProducer> _fileOperationProducers;
            private readonly Dictionary<PersistenceType, SimpleInjector.InstanceProducer> _fileProxyProducers;
            private readonly Dictionary<PersistenceType, SimpleInjector.InstanceProducer> _fileSystemProducers;
            private readonly Dictionary<PersistenceType, SimpleInjector.InstanceProducer> _fileTrackerProducers;

            /// <summary>
            /// Each getter looks up the producer for the given PersistenceType and casts its
            /// instance. A PersistenceType with no entry makes the dictionary indexer throw
            /// KeyNotFoundException, and the producer's lifestyle decides whether repeated calls
            /// return the same object.
            /// </summary>
            public IFileSystem GetFileSystem(PersistenceType persistenceType)
            {
                var instance = _fileSystemProducers[persistenceType].GetInstance();
                return (IFileSystem)instance;
            }

            public IFileProxy GetFileProxy(PersistenceType persistenceType)
            {
                var instance = _fileProxyProducers[persistenceType].GetInstance();
                return (IFileProxy)instance;
            }

            public IFileTracker GetFileTracker(PersistenceType persistenceType)
            {
                var instance = _fileTrackerProducers[persistenceType].GetInstance();
                return (IFileTracker)instance;
            }

            public IFileOperationHandler GetFileOperationHandler(PersistenceType persistenceType)
            {
                var instance = _fileOperationProducers[persistenceType].GetInstance();
                return (IFileOperationHandler)instance;
            }
        }
    }
}
