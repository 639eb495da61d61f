using System;
using System.Reactive.Subjects;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// A request to save (or open) a file: the path (null to ask the user), whether a listener
    /// cancelled it, and how it ended.
    /// </summary>
    public class FileRequest
    {
        private readonly AsyncSubject<FileRequest> _completed = new AsyncSubject<FileRequest>();

        public FileRequest()
        {
        }

        public FileRequest(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        /// <summary>
        /// Set by a listener to stop the operation before it starts.
        /// </summary>
        public bool Cancel { get; set; }

        public bool IsCompleted { get; private set; }

        /// <summary>
        /// True when the request completed without being cancelled and without an error.
        /// </summary>
        public bool IsSuccessful => IsCompleted && !Cancel && Exception == null;

        public Exception Exception { get; private set; }

        /// <summary>
        /// Gives the request, then ends, once it has completed (also to a later subscriber).
        /// </summary>
        public IObservable<FileRequest> Completed => _completed;

        public void Complete(Exception exception = null)
        {
            Exception = exception;
            IsCompleted = true;
            _completed.OnNext(this);
            _completed.OnCompleted();
        }
    }
}
