/*
 * Event data carrying the DataSourceStatus that a status change reports, fixed when the args are
 * built.
 */
using System;
using Fenreria.Interfaces.DataSourceManager;

namespace Fenreria.UI.Client.Controllers
{
    public class DataSourceStatusChangedEventArgs : EventArgs
    {
        public DataSourceStatusChangedEventArgs(DataSourceStatus status)
        {
            Status = status;
        }

        public DataSourceStatus Status { get; }
    }
}
