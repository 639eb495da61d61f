using System;
using System.Linq;

namespace Fenreria.UI.Client.Configuration
{
    /// <summary>
    /// Class that defines the configurations used when wanting to save or open data.
    /// </summary>
    public class DataPersistenceConfiguration
    {
        #region Constructor

        /// <summary>
        /// Private so instances come only from ForLoad or ForSave, each of which fixes the
        /// parameters that do not apply to its operation.
        /// </summary>
        DataPersistenceConfiguration(int frameStart, int numberOfFrames, int bufferStart, bool resizeBuffer, bool includeSettings, bool overwrite)
        {
            FrameStart = frameStart;
            NumberOfFrames = numberOfFrames;
            BufferStart = bufferStart;
            ResizeBuffer = resizeBuffer;
            IncludeSettings = includeSettings;
            Overwrite = overwrite;

            // The safer of the start up is to stop the current source and disconnect the camera.
            StopCurrentSource = true;
            DisconnectCurrentSource = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The buffer index to start loading in, if only one buffer exists set to 0.
        /// To load into whatever is current set it to -1.
        /// </summary>
        public int BufferStart { get; private set; }

        /// <summary>
        /// The first frame to read from.
        /// </summary>
        public int FrameStart { get; private set; }

        /// <summary>
        /// Flags whether include the capture settings is wanted or not.
        /// </summary>
        public bool IncludeSettings { get; private set; }

        /// <summary>
        /// The total number of frames.
        /// </summary>
        public int NumberOfFrames { get; }

        /// <summary>
        /// Only ForSave can set this; ForLoad always passes false.
        /// </summary>
        public bool Overwrite { get; private set; }

        /// <summary>
        /// Flag indicating whether the camera buffer should be resized or not to accommmodate the number os frames.
        /// </summary>
        public bool ResizeBuffer { get; private set; }

        /// <summary>
        ///  Describes the data format of the saved file.
        /// </summary>
        public Interfaces.FrameDataType FrameSaveFormat { get; set; }

        /// <summary>
        /// Flag indicating whether an existing camera should be stopped before setting the file as the new camera source.
        /// If the file operation is a Save this particular setting has no effect.
        /// </summary>
        public bool StopCurrentSource { get; set; }

        /// <summary>
        /// Flag indicating whether an existing camera should be disconnected before setting the file as the new camera source.
        /// If the file operation is a Save this particular setting has no effect.
        /// </summary>
        public bool DisconnectCurrentSource { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a configuration intended to be used for opening/loading a file into the application.
        /// </summary>
        /// <param name="frameStart">The first frame to read from.</param>
        /// <param name="numberOfFrames">The total number of frames to load the file with.</param>
        /// <param name="bufferStart">The buffer index to start loading in, if only one buffer exists set to 0.
        /// If using the currently active buffer pass the value -1.</param>
        /// <param name="resizeBuffer">Flag indicating whether to resize the buffers or not to accomodate the incoming frames.</param>        
        /// <param name="includeSettings">Flag indicating whether to include the capture settings or not.
        /// If expecting Multiframe Files then this should be set to false.</param>
        /// <returns>An instance of <see cref="DataPersistenceConfiguration"/> defined for a Load/Open Operation.</returns>

        public static DataPersistenceConfiguration ForLoad(int frameStart, int numberOfFrames, int bufferStart, bool resizeBuffer, bool includeSettings)
        {
            // Loads never overwrite, so overwrite is fixed to false.
            return new DataPersistenceConfiguration(frameStart, numberOfFrames, bufferStart, resizeBuffer, includeSettings, false);
        }

        /// <summary>
        /// Creates a configuration intended to be used for saving/exporting current frames into a file.
        /// </summary>
        /// <param name="numberOfFrames">The total number of frames to load the file with.</param>
        /// <param name="bufferStart">The buffer index to start saving from, if only one buffer exists set to 0.
        /// If using the currently active buffer pass the value -1.</param>
        /// <param name="includeSettings">Flag indicating whether to include the capture settings or not.
        /// If expecting Multiframe Files then this should be set to false.</param>
        /// <param name="overwrite">Flag indicating whether to overwrite the file that is selected or not.</param>
        /// <returns>An instance of <see cref="DataPersistenceConfiguration"/> defined for a Save Operation.</returns>
        public static DataPersistenceConfiguration ForSave(int numberOfFrames, int bufferStart, bool includeSettings, bool overwrite)
        {
            // Saves always start at frame 0 and never resize the buffer; only the frame count,
            // buffer index (-1 for the current buffer), settings and overwrite flags vary.
            return new DataPersistenceConfiguration(0, numberOfFrames, bufferStart, false, includeSettings, overwrite);
        }
        #endregion
    }
}
