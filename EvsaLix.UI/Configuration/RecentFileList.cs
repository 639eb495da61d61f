/*
 * Keeps an ordered, duplicate-free list of paths under a lock and reports changes through three
 * subjects, raised after the lock is released: each promoted path, each path that falls off or is
 * removed, and then the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// The recently used files, the latest first, at most <see cref="MaxCount"/>.
    /// </summary>
    public sealed class RecentFileList : IDisposable
    {
        public const int MaxCount = 10;

        private readonly object _lock = new object();
        private readonly IFileSystem _fileSystem;
        private readonly List<string> _files = new List<string>();
        private readonly Subject<string> _pathRemoved = new Subject<string>();
        private readonly Subject<string> _pathPromoted = new Subject<string>();
        /// <summary>
        /// Starts with an empty array and, as a BehaviorSubject, hands each new subscriber the
        /// current list at once.
        /// </summary>
        private readonly BehaviorSubject<string[]> _changed = new BehaviorSubject<string[]>(new string[0]);

        public RecentFileList(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public IReadOnlyList<string> RecentFiles
        {
            get
            {
                lock (_lock)
                {
                    // A copy, so callers can walk it without holding the lock.
                    return _files.ToArray();
                }
            }
        }

        public IObservable<string> PathRemoved => _pathRemoved;

        /// <summary>
        /// The paths moved (or added) to the top.
        /// </summary>
        public IObservable<string> PathPromoted => _pathPromoted;

        /// <summary>
        /// The whole list after each change.
        /// </summary>
        public IObservable<string[]> Changed => _changed;

        /// <summary>
        /// The latest file that still exists; null when none does.
        /// </summary>
        public string GetNextAvailableFile()
        {
            return RecentFiles.FirstOrDefault(f => _fileSystem.File.Exists(f));
        }

        public void Promote(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            string[] dropped;
            lock (_lock)
            {
                // Removing first keeps each path once; for example, promoting a path already third
                // in a full list of ten moves it to the top and drops nothing.
                _files.Remove(path);
                _files.Insert(0, path);
                // With eleven entries after the insert, dropped holds the oldest one and
                // RemoveRange(10, 1) cuts it; with three, Math.Min gives RemoveRange(3, 0), which
                // removes nothing.
                dropped = _files.Skip(MaxCount).ToArray();
                _files.RemoveRange(Math.Min(MaxCount, _files.Count), dropped.Length);
            }

            _pathPromoted.OnNext(path);
            foreach (var file in dropped)
            {
                _pathRemoved.OnNext(file);
            }

            _changed.OnNext(RecentFiles.ToArray());
        }

        public void Remove(string path)
        {
            bool removed;
            lock (_lock)
            {
                removed = _files.Remove(path);
            }

            // Nothing is raised for a path that was not in the list.
            if (removed)
            {
                _pathRemoved.OnNext(path);
                _changed.OnNext(RecentFiles.ToArray());
            }
        }

        /// <summary>
        /// Replaces the list (as restored from the settings) without telling each path.
        /// </summary>
        internal void Reset(IEnumerable<string> paths)
        {
            lock (_lock)
            {
                _files.Clear();
                // Empty and null paths are skipped, later duplicates dropped and the rest cut to
                // the first ten; Changed keeps its previous value.
                _files.AddRange((paths ?? new string[0]).Where(p => !string.IsNullOrEmpty(p)).Distinct().Take(MaxCount));
            }
        }

        public void Dispose()
        {
            _pathRemoved.Dispose();
            _pathPromoted.Dispose();
            _changed.Dispose();
        }
    }
}
