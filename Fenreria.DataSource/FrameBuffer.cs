using System;
using System.Collections.Generic;
using System.Linq;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Profiling.Client;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    /// <summary>
    /// The frame slots, numbered from 1. Each new frame goes to the first slot after the current
    /// one that is not write protected, so protected frames (such as caustic points) stay while
    /// the others roll. Changes of its size and each frame served call IFrameBufferChange.
    /// </summary>
    public class FrameBuffer : IFrameBuffer, ISupportServerChange
    {
        private readonly ServerChangeCollection<IFrameBufferChange> _callbacks = new ServerChangeCollection<IFrameBufferChange>();
        private readonly object _lock = new object();
        private readonly List<Frame> _frames = new List<Frame> { new Frame() };
        private readonly HashSet<Frame> _protected = new HashSet<Frame>();
        private int _current = 1;

        /// <summary>
        /// Shrinking drops free slots from the end first; one free slot always stays.
        /// </summary>
        public int NumFrames
        {
            get { lock (_lock) return _frames.Count; }
            set
            {
                lock (_lock)
                {
                    while (_frames.Count < value)
                        _frames.Add(new Frame());

                    for (int i = _frames.Count - 1; i >= 0 && _frames.Count > Math.Max(value, _protected.Count + 1); i--)
                    {
                        if (!_protected.Contains(_frames[i]))
                            _frames.RemoveAt(i);
                    }

                    _current = Math.Min(_current, _frames.Count);
                }

                _callbacks.CallAll(cb => cb.BufferSizeChanged(this));
            }
        }

        public int CurrentFrameNum
        {
            get { lock (_lock) return _current; }
        }

        public IFrame GetFrame(int frameNum)
        {
            lock (_lock)
            {
                if (frameNum < 1 || frameNum > _frames.Count)
                    throw new ArgumentOutOfRangeException(nameof(frameNum), frameNum, "No such frame in the buffer");

                return _frames[frameNum - 1];
            }
        }

        public bool WriteProtectOn
        {
            get { lock (_lock) return _protected.Contains(_frames[_current - 1]); }
            set
            {
                lock (_lock)
                {
                    if (value)
                        _protected.Add(_frames[_current - 1]);
                    else
                        _protected.Remove(_frames[_current - 1]);
                }
            }
        }

        public bool WriteProtectAllOn
        {
            get { lock (_lock) return _frames.Where(f => f.HasData).All(_protected.Contains); }
            set
            {
                lock (_lock)
                {
                    _protected.Clear();
                    if (value)
                        _protected.UnionWith(_frames.Where(f => f.HasData));
                }
            }
        }

        public void ReleaseWriteProtect(int frameNum)
        {
            lock (_lock)
                _protected.Remove((Frame)GetFrame(frameNum));
        }

        public IList<int> WriteProtectList
        {
            get
            {
                lock (_lock)
                    return Enumerable.Range(1, _frames.Count).Where(n => _protected.Contains(_frames[n - 1])).ToList();
            }
        }

        /// <summary>
        /// Makes the next free slot current and returns it for the incoming frame; with every slot
        /// protected a slot is added.
        /// </summary>
        public Frame NextFrame()
        {
            lock (_lock)
            {
                for (int step = 1; step <= _frames.Count; step++)
                {
                    int index = (_current - 1 + step) % _frames.Count;
                    if (!_protected.Contains(_frames[index]))
                    {
                        _current = index + 1;
                        return _frames[index];
                    }
                }

                _frames.Add(new Frame());
                _current = _frames.Count;
                return _frames[_current - 1];
            }
        }

        /// <summary>
        /// Tells listeners the current slot holds a new frame.
        /// </summary>
        public void FrameServed()
        {
            _callbacks.CallAll(cb => cb.FrameServed(this));
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IFrameBufferChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IFrameBufferChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            (callback as IFrameBufferChange)?.BufferSizeChanged(this);
            (callback as IFrameBufferChange)?.FrameServed(this);
        }
    }
}
