using System;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSourceManager
{
    /// <summary>
    /// Told when an ISourceStartStop (the sender) changes its status.
    /// </summary>
    public interface ISourceStartStopChange : IServerChange
    {
        void SourceStatusChanged(object sender);

        /// <summary>
        /// A setting of the data source failed, or its frames stopped by a failure.
        /// </summary>
        void SourceError(Exception error);
    }
}
