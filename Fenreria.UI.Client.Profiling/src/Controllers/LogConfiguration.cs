/*
 * Immutable set of logging options built from a file name, an overwrite mode, a stop flag and a
 * list of log types. Each LogType given turns on its matching Enable flag. Types not listed leave
 * their flags false, repeats change nothing, and a value outside the seven handled cases is
 * ignored.
 */
using Fenreria.Interfaces.Logger;
using System;

namespace Fenreria.UI.Client.Controllers
{
    public class LogConfiguration
    {
        /// <summary>
        /// With no log types every Enable flag stays false; a null array makes the foreach throw
        /// NullReferenceException.
        /// </summary>
        public LogConfiguration(string fileName, OverwriteMode overwriteMode, bool stopSourceOnCompletion, params LogType[] logTypes)
        {
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            OverwriteMode = overwriteMode;
            StopSourceOnCompletion = stopSourceOnCompletion;
            // For example, Binary and Results set EnableBinaryLogging and EnableResultsLogging,
            // and the other five flags stay false.
            foreach (var logType in logTypes)
            {
                switch (logType)
                {
                    case LogType.Binary:
                        EnableBinaryLogging = true;
                        break;

                    case LogType.ASCII:
                        EnableAsciiLogging = true;
                        break;

                    case LogType.Results:
                        EnableResultsLogging = true;
                        break;

                    case LogType.Cursor:
                        EnableCursorLogging = true;
                        break;

                    case LogType.Summing:
                        EnableSummingLogging = true;
                        break;

                    case LogType.Image2D:
                        Enable2DImageLogging = true;
                        break;

                    case LogType.Image3D:
                        Enable3DImageLogging = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Never null, because the constructor rejects a null name.
        /// </summary>
        public string FileName { get; }

        public OverwriteMode OverwriteMode { get; }

        public bool EnableBinaryLogging { get; }

        public bool EnableAsciiLogging { get; }

        public bool EnableResultsLogging { get; }

        public bool EnableSummingLogging { get; }

        public bool EnableCursorLogging { get; }

        public bool Enable2DImageLogging { get; }

        public bool Enable3DImageLogging { get; }

        public bool StopSourceOnCompletion { get; }
    }
}
