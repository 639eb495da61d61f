using System;

namespace EvsaLix
{
    public static class ProgressChangeHandlerExtensions
    {
        /// <summary>
        /// Reports the work done (100 %) when the result is disposed, so a using block completes
        /// the progress however it is left.
        /// </summary>
        public static IDisposable Complete(this IProgressChangeHandler progressChangeHandler)
        {
            if (progressChangeHandler == null) throw new ArgumentNullException(nameof(progressChangeHandler));
            return new Completion(progressChangeHandler);
        }

        private sealed class Completion : IDisposable
        {
            private IProgressChangeHandler _progressChangeHandler;

            public Completion(IProgressChangeHandler progressChangeHandler) => _progressChangeHandler = progressChangeHandler;

            public void Dispose()
            {
                _progressChangeHandler?.HandleProgressChange(Progress.FromPercentage(100));
                _progressChangeHandler = null;
            }
        }
    }
}
