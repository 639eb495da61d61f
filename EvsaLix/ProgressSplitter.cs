using System;
using System.Collections.Generic;
using System.Linq;

namespace EvsaLix
{
    /// <summary>
    /// Splits a piece of work into equal shares: each <see cref="Split"/> adds a share, and the
    /// handler given is told the mean progress of all shares whenever one of them changes.
    /// </summary>
    public sealed class ProgressSplitter
    {
        private readonly IProgressChangeHandler _progressChangeHandler;
        private readonly List<Share> _shares = new List<Share>();

        public ProgressSplitter(IProgressChangeHandler progressChangeHandler)
        {
            _progressChangeHandler = progressChangeHandler ?? throw new ArgumentNullException(nameof(progressChangeHandler));
        }

        public IProgressContext Split()
        {
            var share = new Share(this);
            lock (_shares)
            {
                _shares.Add(share);
            }

            return share;
        }

        private void OnShareChanged()
        {
            double percentage;
            lock (_shares)
            {
                percentage = _shares.Average(s => s.Percentage);
            }

            _progressChangeHandler.HandleProgressChange(Progress.FromPercentage(percentage));
        }

        private sealed class Share : IProgressContext
        {
            private readonly ProgressSplitter _splitter;

            public Share(ProgressSplitter splitter) => _splitter = splitter;

            public double Percentage { get; private set; }

            public void HandleProgressChange(Progress progress)
            {
                Percentage = progress?.Percentage ?? 0;
                _splitter.OnShareChanged();
            }
        }
    }
}
