using System;
using System.Collections.Generic;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Profiling.Client;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    /// <summary>
    /// Sums and averages the camera's frames before they are buffered. Each frame handed on is the
    /// sum of the last FrameSummingCount frames (none until that many have come), averaged over
    /// the last FrameAverageCount sums (those there are, at first). A change of either count or
    /// of the frame size starts anew.
    /// </summary>
    public class FrameProcessor : IProcessor, ISupportServerChange
    {
        private readonly ServerChangeCollection<IProcessorChange> _callbacks = new ServerChangeCollection<IProcessorChange>();
        private readonly Queue<int[]> _frames = new Queue<int[]>();
        private readonly Queue<long[]> _sums = new Queue<long[]>();
        private ushort _summingCount = 1, _averageCount = 1;

        public ushort FrameSummingCount
        {
            get => _summingCount;
            set
            {
                lock (_frames)
                {
                    _summingCount = Math.Max(value, (ushort)1);
                    Clear();
                }

                _callbacks.CallAll(cb => cb.SummingCountChanged(this));
            }
        }

        public ushort FrameAverageCount
        {
            get => _averageCount;
            set
            {
                lock (_frames)
                {
                    _averageCount = Math.Max(value, (ushort)1);
                    Clear();
                }

                _callbacks.CallAll(cb => cb.AveragingCountChanged(this));
            }
        }

        /// <summary>
        /// The frame to hand on for the raw frame that came, with the bits its values take beyond
        /// one frame's; false while a sum is not complete.
        /// </summary>
        public bool Process(int[] raw, out int[] processed, out int extraBits)
        {
            lock (_frames)
            {
                processed = raw;
                extraBits = 0;
                if (_summingCount == 1 && _averageCount == 1)
                    return true;

                if (_frames.Count > 0 && _frames.Peek().Length != raw.Length)
                    Clear();

                _frames.Enqueue(raw);
                while (_frames.Count > _summingCount)
                    _frames.Dequeue();
                if (_frames.Count < _summingCount)
                    return false;

                var sum = new long[raw.Length];
                foreach (var frame in _frames)
                {
                    for (int i = 0; i < sum.Length; i++)
                        sum[i] += frame[i];
                }

                _sums.Enqueue(sum);
                while (_sums.Count > _averageCount)
                    _sums.Dequeue();

                processed = new int[raw.Length];
                for (int i = 0; i < processed.Length; i++)
                {
                    long total = 0;
                    foreach (var s in _sums)
                        total += s[i];
                    processed[i] = (int)Math.Max(Math.Min(Math.Round((double)total / _sums.Count), int.MaxValue), int.MinValue);
                }

                extraBits = (int)Math.Ceiling(Math.Log(_summingCount, 2));
                return true;
            }
        }

        private void Clear()
        {
            _frames.Clear();
            _sums.Clear();
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IProcessorChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IProcessorChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            (callback as IProcessorChange)?.SummingCountChanged(this);
            (callback as IProcessorChange)?.AveragingCountChanged(this);
        }
    }
}
