using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EvsaLix.Results;
using EvsaLix.UI.UserInput;
using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.UI.Client.Configuration
{
    /// <summary>
    /// Contract for saving and loading captured frame data, building on the file proxy from
    /// EvsaLix.
    /// </summary>
    public interface IDataPersistenceManager : EvsaLix.UI.Configuration.IFileProxy
    {
        /// <summary>
        /// Capacity of the frame buffer, kept apart from the count of frames actually held.
        /// </summary>
        int DataFrameBufferSize { get; }

        int DataFrameCount { get; }

        /// <summary>
        /// The form a save writes its frames in when no configuration is given.
        /// </summary>
        Fenreria.Interfaces.FrameDataType FrameSaveFormat { get; set; }

        /// <summary>
        /// Sets options to apply on the next load instead of passing them with the load call.
        /// </summary>
        void ConfigureNextLoad(DataPersistenceConfiguration configuration);

        DataFileDetails GetDataFileDetails(string file);

        /// <summary>
        /// Both load and save report progress through the given updater while they run.
        /// </summary>
        void Load(string file, DataPersistenceConfiguration configuration, IProgressUpdater progressUpdater);

        void Save(string file, DataPersistenceConfiguration configuration, IProgressUpdater progressUpdater);
    }
}
