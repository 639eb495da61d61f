/*
 * Event data carrying the data source an event concerns; the constructor accepts null.
 */
using System;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.UI.Client.Controllers
{
    public class DataSourceEventArgs : EventArgs
    {
        public DataSourceEventArgs(IDSInfo dataSource)
        {
            DataSource = dataSource;
        }

        public IDSInfo DataSource { get; }
    }
}
