/*
 * An exception that carries the data source whose selection failed, so a handler can read it from
 * DataSource alongside the message and inner exception.
 */
using System;
using System.Runtime.Serialization;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.UI.Client.Configuration
{
  public class DataSourceSelectionFailedException : Exception
  {
    public DataSourceSelectionFailedException(IDSInfo dataSource)
    {
      DataSource=dataSource;
    }

    public DataSourceSelectionFailedException(string message, IDSInfo dataSource) : base(message)
    {
      DataSource=dataSource;
    }

    public DataSourceSelectionFailedException(string message, Exception innerException, IDSInfo dataSource) : base(message, innerException)
    {
      DataSource=dataSource;
    }

    /// <summary>
    /// Only base Exception fields are restored here; DataSource is not read from info, so it stays
    /// null on an instance built this way.
    /// </summary>
    protected DataSourceSelectionFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    public IDSInfo DataSource { get; }
  }
}
