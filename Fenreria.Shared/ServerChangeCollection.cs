using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.Remoting;

namespace Fenreria.Shared
{
    /// <summary>
    /// The change callbacks a service notifies. Callbacks are kept by reference, so a remote
    /// listener is never asked to compare itself. Safe to use from several threads.
    /// </summary>
    public class ServerChangeCollection<T> where T : class
    {
        private readonly List<T> _callbacks = new List<T>();
        private readonly string _owner;

        public ServerChangeCollection() : this(null)
        {
        }

        /// <param name="owner">Names the owning service in trace messages.</param>
        public ServerChangeCollection(string owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// False for null (a callback of the wrong type cast to T) and for one already added.
        /// </summary>
        public bool AddCallback(T callback)
        {
            if (callback == null)
                return false;

            lock (_callbacks)
            {
                if (_callbacks.Exists(c => ReferenceEquals(c, callback)))
                    return false;

                _callbacks.Add(callback);
                return true;
            }
        }

        /// <summary>
        /// False when the callback was not in the collection.
        /// </summary>
        public bool RemoveCallback(T callback)
        {
            lock (_callbacks)
            {
                var index = _callbacks.FindIndex(c => ReferenceEquals(c, callback));
                if (index < 0)
                    return false;

                _callbacks.RemoveAt(index);
                return true;
            }
        }

        /// <summary>
        /// A copy, so callbacks may add or remove themselves while it is walked.
        /// </summary>
        public List<T> GetCallbacks()
        {
            lock (_callbacks)
                return new List<T>(_callbacks);
        }

        /// <summary>
        /// Calls every callback in the order they were added. A failing callback never stops the
        /// others or reaches the notifying service (which may be on a timer thread): a listener
        /// whose process or connection is gone is dropped, any other failure is traced.
        /// </summary>
        public void CallAll(Action<T> call)
        {
            foreach (var callback in GetCallbacks())
            {
                try
                {
                    call(callback);
                }
                catch (Exception e) when (e is RemotingException || e is SocketException)
                {
                    RemoveCallback(callback);
                }
                catch (Exception e)
                {
                    Trace.TraceError("{0}: change callback failed: {1}", _owner ?? typeof(T).Name, e);
                }
            }
        }
    }
}
