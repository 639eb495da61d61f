using BeamPeek.Interfaces.Common;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System.Collections.Generic;

namespace BeamPeekCommon
{
    /// <summary>
    /// Keeps errors in the order they were logged and notifies each registered IErrorOccurred
    /// listener on every new entry.
    /// </summary>
    public class ErrorLog : IErrorLog, ISupportServerChange
    {
        /// <summary>
        /// The number of errors in the log
        /// </summary>
        public int Count => _errs.Count;

        /// <summary>
        /// The last error in the log
        /// If the log is empty, this will be null
        /// </summary>
        public IError LastError => _errs.Count > 0 ? _errs[_errs.Count - 1] : null;

        /// <summary>
        /// All errors in the error log, in the order they were logged
        /// </summary>
        public IList<IError> AllErrors => _errs;

        /// <summary>
        /// Log an error
        /// </summary>
        /// <param name="errorID">The Library-wide ID for the Error</param>
        /// <param name="desc">A human readable description of the Error</param>
        public void Log(ErrorID errorID, string desc)
        {
            // The error is stored before listeners are called, so a listener reading LastError or
            // Count inside ErrorOccurred sees the new entry.
            _errs.Add(new Error(errorID, desc));

            // Fire our errors event
            _callbacks.CallAll(r => r.ErrorOccurred(this));
        }

        /// <summary>
        /// Utility function: Adds a callback if not already added
        /// </summary>
        /// <param name="callback">The function callback</param>
        /// <returns>True if the callback was added to the collection, False if not (mainly because it was already added)</returns>
        public bool AddCallback(IServerChange callback)
        {
            // A callback that does not implement IErrorOccurred is cast to null before being
            // handed on, so what happens then depends on ServerChangeCollection.
            return _callbacks.AddCallback(callback as IErrorOccurred);
        }

        /// <summary>
        /// Utility function: Removes a callback
        /// </summary>
        /// <param name="callback">The function callback</param>
        /// <returns>True if the callback was removed, False if the callback did not exist</returns>
        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IErrorOccurred);
        }

        /// <summary>
        /// Notification of data changed on the active data set.
        /// It is used to trigger automatic update with data changed notification.
        /// </summary>
        /// <param name="callback">The IServerChange that originally triggered the data changed</param>
        public void EventRefresh(IServerChange callback)
        {
            IErrorOccurred visitor = callback as IErrorOccurred;
            // Listeners that are not IErrorOccurred are ignored, and with an empty log there is
            // nothing to report, so no call is made.
            if (visitor == null || Count == 0)
                return;
            visitor.ErrorOccurred(this);
        }

        /// <summary>
        /// AllErrors hands out this same list, so anything added or removed through it changes
        /// Count, LastError and later notifications too.
        /// </summary>
        private IList<IError> _errs = new List<IError>();
        private ServerChangeCollection<IErrorOccurred> _callbacks = new ServerChangeCollection<IErrorOccurred>("C:\\agent\\_work\\29\\s\\BeamPeek\\Source\\BeamPeekCommon\\ErrorLog.cs");
    }
}
