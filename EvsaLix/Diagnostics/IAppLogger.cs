using System;

namespace EvsaLix.Diagnostics
{
    /// <summary>
    /// The application's log. A message template names its values in braces ("{File}"), given
    /// after it in order.
    /// </summary>
    public interface IAppLogger
    {
        void Error(Exception exception, string message);

        void Error(Exception exception, string messageTemplate, params object[] propertyValues);

        void Error(string message);

        void Error(string messageTemplate, params object[] propertyValues);

        void Warning(string message);

        void Information(string message);

        void Debug(string message);

        void Verbose(string message);
    }
}
