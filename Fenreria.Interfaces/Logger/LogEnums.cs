namespace Fenreria.Interfaces.Logger
{
    /// <summary>
    /// The state of the logger; every value but OK is a failure it waits to have acknowledged.
    /// Callers spell some failures two ways; the spellings share a value.
    /// </summary>
    public enum LogStatus
    {
        OK,
        /// <summary>Files of the name are there and cannot be appended to.</summary>
        OverwriteFile,
        ExistingFiles,
        /// <summary>No file name is set for a log that is on.</summary>
        NamingError,
        InvalidFilename,
        ReadOnly,
        BadFile,
        FileLocked,
        /// <summary>The log asks for an image that is not there.</summary>
        NoImage,
        NoFileName = NamingError,
        InvalidFileName = InvalidFilename,
        ReadOnlyFile = ReadOnly,
        CorruptFile = BadFile,
        FileInUse = FileLocked,
        BadImage = NoImage,
    }

    /// <summary>
    /// What a log holds: Results the results of the logged partitions (comma separated), ASCII the
    /// frames as text, Binary the frames as numbers, Image2D an image of each frame, Image3D a 3D
    /// view, Cursor the profiles through the cursor, Summing the sum of the frames logged.
    /// NonBinary is ASCII; SpatialCalibration (the profiler's logging screen) is Results.
    /// </summary>
    public enum LogType
    {
        Binary,
        ASCII,
        Results,
        Cursor,
        Summing,
        Image2D,
        Image3D,
        NonBinary = ASCII,
        SpatialCalibration = Results,
    }

    /// <summary>
    /// How long a logging run lasts: until stopped, a number of frames, or a time.
    /// </summary>
    public enum LogSubscriptionModes
    {
        Continuous,
        NumFrames,
        Time,
    }
}
