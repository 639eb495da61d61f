/*
 * Logs data-source frames to files for as long as a run lasts. Every setting change goes through
 * Set, which marks a new run. On each frame the data source calls ReceiveFrame and then
 * ComputeFrame; under _lock, ComputeFrame starts a run with BeginRun when one is marked, writes
 * the frame with Log, counts it and ends the run with EndRun when the subscription limit is
 * reached. A failure latches through Fail and stops logging until AllowReceive. Change callbacks
 * are raised outside the lock, and some are queued to the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Profiler
{
    /// <summary>
    /// Logs each frame the data source computes while it runs, after the result engine: each log
    /// that is on writes to a file named after its file name — Results to name.csv (a header, then
    /// per frame one row per logged partition: time, frame, partition and each result), ASCII to
    /// name.txt (the raw counts of each frame as rows of text), Binary to name.bin (width, height
    /// and the raw counts of each frame as 32-bit integers), Image2D to name_frame.pgm (a 16-bit
    /// grey image of each frame), Cursor to name_cursor.csv (the row and column through each
    /// logged partition's cursor) and Summing to name_sum.bin (the sum of the frames of the run,
    /// when the run ends). There is no 3D view here, so Image3D fails with NoImage.
    /// </summary>
    public class Logger : ILogger, ILoggerSubscription, IPartitionLogger, IFrameComputer, ISourceStartStopChange
    {
        /// <summary>
        /// Logger-level listeners: on/off, file name, overwrite and error notifications go here.
        /// </summary>
        private readonly ServerChangeCollection<ILoggerChange> _callbacks = new ServerChangeCollection<ILoggerChange>(nameof(Logger));
        /// <summary>
        /// Listeners for LogMode, NumFrames, Time and StopRun changes and for per-frame progress
        /// updates.
        /// </summary>
        private readonly ServerChangeCollection<ILoggerSubscriptionChange> _subscriptionCallbacks = new ServerChangeCollection<ILoggerSubscriptionChange>(nameof(Logger));
        /// <summary>
        /// Listeners told when the set of logged partitions changes.
        /// </summary>
        private readonly ServerChangeCollection<IPartitionLoggingChange> _partitionCallbacks = new ServerChangeCollection<IPartitionLoggingChange>(nameof(Logger));
        private readonly ISupportGetInterfaceX _dsTrunk;
        private readonly ResultEngineCLT _engine;
        private readonly object _lock = new object();
        /// <summary>
        /// Both dictionaries get an entry for every LogType in the constructor, so indexing them by
        /// any enum member never misses.
        /// </summary>
        private readonly Dictionary<LogType, bool> _on = new Dictionary<LogType, bool>();
        private readonly Dictionary<LogType, string> _fileNames = new Dictionary<LogType, string>();
        /// <summary>
        /// Partition ids picked through LogPartition; ignored while _logAllPartitions is true.
        /// </summary>
        private readonly HashSet<string> _partitions = new HashSet<string>();
        /// <summary>
        /// _newRun starts true so the first running frame begins a run; _runDone blocks logging
        /// until the next run; _failed blocks ComputeFrame entirely until AllowReceive.
        /// </summary>
        private bool _overwrite, _clearOverwrite, _logAllPartitions, _stopRun, _newRun = true, _runDone, _failed;
        private LogSubscriptionModes _logMode;
        /// <summary>
        /// _logged counts the frames written in the current run and is reset by BeginRun.
        /// </summary>
        private uint _numFrames = 1, _time = 1, _logged;
        private DateTime _runStart;
        private List<string> _columns;
        /// <summary>
        /// Per-pixel running totals held as long so that many summed frames do not overflow; null
        /// until the first summed frame of a run.
        /// </summary>
        private long[] _sum;
        /// <summary>
        /// The last frame handed over by ReceiveFrame, consumed by the following ComputeFrame.
        /// </summary>
        private IFrame _frame;
        /// <summary>
        /// Width and height of the frame the sums were started from; EndRun writes them ahead of
        /// the totals.
        /// </summary>
        private (int Width, int Height, int Shift) _sumFormat;

        public Logger(ISupportGetInterfaceX dsTrunk, ResultEngineCLT engine)
        {
            _dsTrunk = dsTrunk;
            _engine = engine;
            // Every log starts off with an empty name, so turning a log on without naming it makes
            // BeginRun return NamingError.
            foreach (LogType type in Enum.GetValues(typeof(LogType)))
            {
                _on[type] = false;
                _fileNames[type] = string.Empty;
            }

            // Registers for source start/stop notifications and as a frame computer, so
            // ReceiveFrame and ComputeFrame are called per frame.
            Source.AddCallback(this);
            _dsTrunk.GetInterface<IManageFrameComputers>(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()).AddFrameComputer(this);
        }

        /// <summary>
        /// Looked up from the trunk on every use rather than cached.
        /// </summary>
        private ISourceStartStop Source => _dsTrunk.GetInterface<ISourceStartStop>(DataSourceInterfaces.START_STOP_SOURCE.ToString());

        public bool BinaryLoggingOn { get => _on[LogType.Binary]; set => SetOn(LogType.Binary, value); }

        public string BinaryFileName { get => _fileNames[LogType.Binary]; set => SetFileName(LogType.Binary, value); }

        public bool CursorLoggingOn { get => _on[LogType.Cursor]; set => SetOn(LogType.Cursor, value); }

        public string CursorFileName { get => _fileNames[LogType.Cursor]; set => SetFileName(LogType.Cursor, value); }

        public bool Image2DLoggingOn { get => _on[LogType.Image2D]; set => SetOn(LogType.Image2D, value); }

        public string Image2DFileName { get => _fileNames[LogType.Image2D]; set => SetFileName(LogType.Image2D, value); }

        public bool Image3DLoggingOn { get => _on[LogType.Image3D]; set => SetOn(LogType.Image3D, value); }

        public string Image3DFileName { get => _fileNames[LogType.Image3D]; set => SetFileName(LogType.Image3D, value); }

        /// <summary>
        /// The non-binary properties drive the ASCII log type.
        /// </summary>
        public bool NonBinaryLoggingOn { get => _on[LogType.ASCII]; set => SetOn(LogType.ASCII, value); }

        public string NonBinaryFileName { get => _fileNames[LogType.ASCII]; set => SetFileName(LogType.ASCII, value); }

        public bool ResultsLoggingOn { get => _on[LogType.Results]; set => SetOn(LogType.Results, value); }

        public string ResultsFileName { get => _fileNames[LogType.Results]; set => SetFileName(LogType.Results, value); }

        public bool SummingLoggingOn { get => _on[LogType.Summing]; set => SetOn(LogType.Summing, value); }

        public string SummingFileName { get => _fileNames[LogType.Summing]; set => SetFileName(LogType.Summing, value); }

        public bool Overwrite
        {
            get => _overwrite;
            set => Set(() => _overwrite = value, LoggingChanged);
        }

        public bool ClearOverwrite
        {
            get => _clearOverwrite;
            set => Set(() => _clearOverwrite = value, LoggingChanged);
        }

        public LogStatus Status { get; private set; }

        /// <summary>
        /// Write-only trigger that always reads false; setting true ends the run (writing the sum
        /// file) under the lock, then stops the source outside it.
        /// </summary>
        public bool IssueStop
        {
            get => false;
            set
            {
                if (!value)
                    return;

                lock (_lock)
                    EndRun();
                Source.Stop();
            }
        }

        /// <summary>
        /// The failure is taken: further failures are told. The failed run logs no more.
        /// </summary>
        public void AllowReceive()
        {
            lock (_lock)
            {
                // _runDone stays true after Fail, so logging resumes only once a setting change or
                // a source start marks a new run.
                _failed = false;
                Status = LogStatus.OK;
            }
        }

        public LogSubscriptionModes LogMode
        {
            get => _logMode;
            set => Set(() => _logMode = value, SubscriptionChanged);
        }

        public uint NumFrames
        {
            get => _numFrames;
            set => Set(() => _numFrames = value, SubscriptionChanged);
        }

        public uint Time
        {
            get => _time;
            set => Set(() => _time = value, SubscriptionChanged);
        }

        /// <summary>
        /// Frames or whole seconds left in the current run, 0 once it is done or when no mode
        /// applies.
        /// </summary>
        public uint Remainder
        {
            get
            {
                lock (_lock)
                {
                    if (_runDone)
                        return 0;
                    if (_logMode == LogSubscriptionModes.NumFrames)
                        return _numFrames - Math.Min(_logged, _numFrames);
                    if (_logMode == LogSubscriptionModes.Time)
                        return _logged == 0 ? _time : (uint)Math.Max(Math.Ceiling(_time - (DateTime.UtcNow - _runStart).TotalSeconds), 0);
                    return 0;
                }
            }
        }

        public bool StopRun
        {
            get => _stopRun;
            set => Set(() => _stopRun = value, SubscriptionChanged);
        }

        /// <summary>
        /// The HashSet makes adding a duplicate id or removing an absent one a no-op; listeners are
        /// told either way, outside the lock.
        /// </summary>
        public void LogPartition(string partitionId, bool log)
        {
            lock (_lock)
            {
                if (log)
                    _partitions.Add(partitionId);
                else
                    _partitions.Remove(partitionId);
            }

            _partitionCallbacks.CallAll(cb => cb.PartitionLoggingChanged(this));
        }

        /// <summary>
        /// Unlike the other settings, this setter neither takes the lock nor marks a new run.
        /// </summary>
        public bool LogAllPartitions
        {
            get => _logAllPartitions;
            set
            {
                _logAllPartitions = value;
                _partitionCallbacks.CallAll(cb => cb.PartitionLoggingChanged(this));
            }
        }

        public IEnumerable<string> LoggingPartitions
        {
            get
            {
                // Returns a copied list made under the lock, so callers iterate a snapshot; in
                // all-partitions mode it is every partition the engine currently has.
                lock (_lock)
                    return _logAllPartitions ? _engine.PartitionManager.Partitions.Select(p => p.Id).ToList() : _partitions.ToList();
            }
        }

        /// <summary>
        /// After the result engine, so its results are those of the frame.
        /// </summary>
        public FrameComputingPriority ComputingPriority => FrameComputingPriority.Low;

        /// <summary>
        /// Only stores the frame; all of the work happens in ComputeFrame.
        /// </summary>
        public void ReceiveFrame(IFrame frame)
        {
            _frame = frame;
        }

        public void ComputeFrame()
        {
            LogStatus failure;
            bool done;
            lock (_lock)
            {
                // Does nothing when a failure is latched, no log is on, or the source is not
                // running.
                if (_failed || !_on.Values.Any(on => on) || Source.Status != DataSourceStatus.Running)
                    return;

                // A pending new run is validated before anything is written; a failing check
                // latches the failure instead of logging.
                if (_newRun)
                {
                    failure = BeginRun();
                    if (failure != LogStatus.OK)
                    {
                        Fail(failure);
                        return;
                    }
                }

                // Once a run has finished, further frames are ignored until something marks a new
                // run.
                if (_runDone)
                    return;

                failure = Log(_frame);
                if (failure != LogStatus.OK)
                {
                    Fail(failure);
                    return;
                }

                // The frame is counted after it is written. With NumFrames 3, the third frame ends
                // the run; in Time mode the frame that crosses the limit is still logged.
                _logged++;
                done = _logMode == LogSubscriptionModes.NumFrames && _logged >= _numFrames
                    || _logMode == LogSubscriptionModes.Time && (DateTime.UtcNow - _runStart).TotalSeconds >= _time;
                if (done)
                    EndRun();
            }

            // Progress listeners get an update after every logged frame, outside the lock.
            _subscriptionCallbacks.CallAll(cb => cb.LogSubscriptionUpdated(this));
            if (done && _stopRun)
                Task.Run(() => Source.Stop());
        }

        /// <summary>
        /// Checks the file names and applies the overwrite rule: Overwrite starts the files anew
        /// (once only with ClearOverwrite), else a results file of other columns cannot be
        /// appended to.
        /// </summary>
        private LogStatus BeginRun()
        {
            // Resets per-run state before any check, so even a failing start leaves a fresh, empty
            // run.
            _newRun = false;
            _runDone = false;
            _logged = 0;
            _runStart = DateTime.UtcNow;
            _sum = null;
            _columns = null;
            // Checked before the file names, so Image3D fails with NoImage whatever its name.
            if (_on[LogType.Image3D])
                return LogStatus.NoImage;

            // Each log that is on needs a non-blank name whose characters are valid and whose
            // directory already exists.
            foreach (var type in _on.Where(t => t.Value).Select(t => t.Key))
            {
                var name = _fileNames[type];
                if (string.IsNullOrWhiteSpace(name))
                    return LogStatus.NamingError;
                if (name.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || Path.GetFileNameWithoutExtension(name).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                    || !Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(name))))
                    return LogStatus.InvalidFilename;
            }

            // Image2D is left out because its files are named per frame; the other logs have one
            // fixed file each.
            var files = _on.Where(t => t.Value && t.Key != LogType.Image2D).Select(t => FileOf(t.Key, 0)).Where(File.Exists).ToList();
            if (files.Any(f => (File.GetAttributes(f) & FileAttributes.ReadOnly) != 0))
                return LogStatus.ReadOnly;

            // The result columns are fixed for the whole run from the full frame's results at its
            // start.
            _columns = _on[LogType.Results] ? Columns() : null;
            if (_overwrite)
            {
                try
                {
                    // Existing files are deleted so the run starts them anew; a file in use
                    // surfaces as FileLocked.
                    files.ForEach(File.Delete);
                }
                catch (IOException)
                {
                    return LogStatus.FileLocked;
                }

                // With ClearOverwrite, both flags are reset directly instead of through Set, so no
                // new run is marked; the listener call is queued because the caller holds _lock.
                if (_clearOverwrite)
                {
                    _overwrite = _clearOverwrite = false;
                    Task.Run(() => _callbacks.CallAll(cb => cb.LoggingChanged(this)));
                }
            }
            else if (_columns != null && File.Exists(FileOf(LogType.Results, 0)) && File.ReadLines(FileOf(LogType.Results, 0)).FirstOrDefault() != Header())
            {
                return LogStatus.OverwriteFile;
            }

            return LogStatus.OK;
        }

        /// <summary>
        /// Idempotent through _runDone, so repeated stops write the sum file once per run; the file
        /// is replaced, not appended.
        /// </summary>
        private void EndRun()
        {
            if (_runDone)
                return;

            _runDone = true;
            // Only written when summing is on and at least one frame was summed.
            if (_on[LogType.Summing] && _sum != null)
            {
                using (var writer = new BinaryWriter(File.Create(FileOf(LogType.Summing, 0))))
                {
                    writer.Write(_sumFormat.Width);
                    writer.Write(_sumFormat.Height);
                    foreach (long value in _sum)
                        writer.Write(value);
                }
            }
        }

        private LogStatus Log(IFrame frame)
        {
            try
            {
                // Raw counts are the frame data shifted right by NormalizedShift: a value of 4096
                // with shift 4 logs as 256.
                var raw = frame.Data.Select(v => v >> frame.NormalizedShift).ToArray();
                var time = frame.TimeStamp.ToString("o", CultureInfo.InvariantCulture);
                // Ids whose partition no longer exists are skipped.
                var partitions = LoggingPartitions.Select(id => _engine.PartitionManager.GetPartition(id)).Where(p => p != null).ToList();
                if (_on[LogType.Results])
                {
                    var text = new StringBuilder();
                    // The header is written only when the file does not exist yet, so appended
                    // runs keep a single header.
                    if (!File.Exists(FileOf(LogType.Results, 0)))
                        text.AppendLine(Header());
                    foreach (var partition in partitions)
                    {
                        var results = _engine.GetResults(partition.Id).ToDictionary(r => r.Name);
                        // One row per partition: time, sequence id, quoted name, then each
                        // column's value in round-trip format, or empty when the result is absent
                        // or has no value.
                        text.AppendLine(string.Join(",", new[] { time, frame.SequenceID.ToString(CultureInfo.InvariantCulture), Quote(partition.Name) }
                            .Concat(_columns.Select(c => results.TryGetValue(c, out var r) && r.Value.HasValue ? r.Value.Value.ToString("R", CultureInfo.InvariantCulture) : string.Empty))));
                    }

                    File.AppendAllText(FileOf(LogType.Results, 0), text.ToString());
                }

                if (_on[LogType.ASCII])
                {
                    // A title line, then Height lines of Width comma-separated counts.
                    var text = new StringBuilder().AppendLine($"Frame {frame.SequenceID} {time} {frame.Width}x{frame.Height}");
                    for (int y = 0; y < frame.Height; y++)
                        text.AppendLine(string.Join(",", raw.Skip(y * frame.Width).Take(frame.Width)));
                    File.AppendAllText(FileOf(LogType.ASCII, 0), text.ToString());
                }

                if (_on[LogType.Binary])
                {
                    // Frames are appended one after another, each as width, height and the counts
                    // as 32-bit integers.
                    using (var writer = new BinaryWriter(new FileStream(FileOf(LogType.Binary, 0), FileMode.Append)))
                    {
                        writer.Write(frame.Width);
                        writer.Write(frame.Height);
                        foreach (int value in raw)
                            writer.Write(value);
                    }
                }

                if (_on[LogType.Image2D])
                {
                    // Each frame gets its own file named after its sequence id; File.Create
                    // replaces an existing one.
                    using (var stream = File.Create(FileOf(LogType.Image2D, (long)frame.SequenceID)))
                    {
                        // Binary PGM with a maximum of 65535, so each pixel takes two bytes, high
                        // byte first.
                        var header = Encoding.ASCII.GetBytes($"P5\n{frame.Width} {frame.Height}\n65535\n");
                        stream.Write(header, 0, header.Length);
                        foreach (int value in raw)
                        {
                            // Counts are clamped into the 16-bit range: 70000 is written as 65535
                            // and -5 as 0.
                            int pixel = Math.Min(Math.Max(value, 0), 65535);
                            stream.WriteByte((byte)(pixel >> 8));
                            stream.WriteByte((byte)pixel);
                        }
                    }
                }

                if (_on[LogType.Cursor])
                {
                    var text = new StringBuilder();
                    foreach (var partition in partitions)
                    {
                        // Without a cursor for the partition the centre is (0,0); it is then
                        // clamped inside the frame, so x 700 on a 640-wide frame reads column 639.
                        var center = (_engine.GetInterfaceX(ResultEngineInterfaces.Cursor + "." + partition.Id) as ICursor)?.Center ?? new System.Windows.Point();
                        int cx = Math.Min(Math.Max((int)center.X, 0), frame.Width - 1), cy = Math.Min(Math.Max((int)center.Y, 0), frame.Height - 1);
                        // The X row holds the full image row at cy and the Y row the full column
                        // at cx.
                        text.AppendLine(string.Join(",", new[] { time, frame.SequenceID.ToString(), Quote(partition.Name), "X" }.Concat(raw.Skip(cy * frame.Width).Take(frame.Width).Select(v => v.ToString()))));
                        text.AppendLine(string.Join(",", new[] { time, frame.SequenceID.ToString(), Quote(partition.Name), "Y" }.Concat(Enumerable.Range(0, frame.Height).Select(y => raw[y * frame.Width + cx].ToString()))));
                    }

                    File.AppendAllText(FileOf(LogType.Cursor, 0), text.ToString());
                }

                if (_on[LogType.Summing])
                {
                    // The sums restart whenever the frame size changes during a run.
                    if (_sum == null || _sum.Length != raw.Length)
                    {
                        _sum = new long[raw.Length];
                        _sumFormat = (frame.Width, frame.Height, frame.NormalizedShift);
                    }

                    for (int i = 0; i < raw.Length; i++)
                        _sum[i] += raw[i];
                }

                return LogStatus.OK;
            }
            catch (UnauthorizedAccessException)
            {
                return LogStatus.ReadOnly;
            }
            catch (IOException)
            {
                return LogStatus.FileLocked;
            }
        }

        /// <summary>
        /// The result names of the whole frame that are shown, in the order they are made.
        /// </summary>
        private List<string> Columns()
        {
            // Computed from the full-frame partition, so every partition's row uses these columns.
            return _engine.GetResults(PartitionManager.FullFrame).Where(r => !r.IsHidden && !r.IsDead).Select(r => r.Name).ToList();
        }

        private string Header()
        {
            return string.Join(",", new[] { "Time", "Frame", "Partition" }.Concat(_columns));
        }

        private static string Quote(string text)
        {
            // CSV quoting: a name containing a comma or quote is wrapped in quotes with inner
            // quotes doubled, so a"b becomes "a""b".
            return text.IndexOfAny(new[] { ',', '"' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// The extension of the given name is dropped and replaced per type: logs/run.dat gives
        /// run.csv, run.txt, run.bin, run_42.pgm for frame 42, run_cursor.csv or run_sum.bin in the
        /// full path of logs.
        /// </summary>
        private string FileOf(LogType type, long frame)
        {
            var name = _fileNames[type];
            var stem = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(name)), Path.GetFileNameWithoutExtension(name));
            switch (type)
            {
                case LogType.Results:
                    return stem + ".csv";
                case LogType.ASCII:
                    return stem + ".txt";
                case LogType.Binary:
                    return stem + ".bin";
                case LogType.Image2D:
                    return stem + "_" + frame + ".pgm";
                case LogType.Cursor:
                    return stem + "_cursor.csv";
                // Summing and any other type land here.
                default:
                    return stem + "_sum.bin";
            }
        }

        /// <summary>
        /// Latches the failure and ends the run; the error callback is queued because the caller
        /// holds _lock.
        /// </summary>
        private void Fail(LogStatus status)
        {
            _failed = true;
            _runDone = true;
            Status = status;
            Task.Run(() => _callbacks.CallAll(cb => cb.LoggingErred(this)));
        }

        private void SetOn(LogType type, bool on)
        {
            Set(() => _on[type] = on, LoggingChanged);
        }

        private void SetFileName(LogType type, string name)
        {
            // A null name is stored as empty, which BeginRun rejects when that log is on.
            Set(() => _fileNames[type] = name ?? string.Empty, () => _callbacks.CallAll(cb => cb.LoggingNameChanged(this)));
        }

        /// <summary>
        /// A change of the logs starts a new run with the next frame.
        /// </summary>
        private void Set(Action change, Action notify)
        {
            // The change and the new-run mark happen together under the lock; listeners are
            // notified afterwards outside it.
            lock (_lock)
            {
                change();
                _newRun = true;
            }

            notify();
        }

        private void LoggingChanged()
        {
            _callbacks.CallAll(cb => cb.LoggingChanged(this));
        }

        private void SubscriptionChanged()
        {
            _subscriptionCallbacks.CallAll(cb => cb.LogSubscriptionChanged(this));
        }

        /// <summary>
        /// A start begins a new run; a stop ends the run.
        /// </summary>
        void ISourceStartStopChange.SourceStatusChanged(object sender)
        {
            lock (_lock)
            {
                // A start marks a new run; any other status ends the current run, unless no run
                // has begun since the last mark.
                if (((ISourceStartStop)sender).Status == DataSourceStatus.Running)
                    _newRun = true;
                else if (!_newRun)
                    EndRun();
            }
        }

        void ISourceStartStopChange.SourceError(Exception error)
        {
        }

        /// <summary>
        /// Takes logger (ILoggerChange), subscription (ILoggerSubscriptionChange) and partition
        /// (IPartitionLoggingChange) callbacks.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            // The non-short-circuit | offers the callback to all three collections; the result is
            // true if any of them took it.
            return _callbacks.AddCallback(callback as ILoggerChange) | _subscriptionCallbacks.AddCallback(callback as ILoggerSubscriptionChange)
                | _partitionCallbacks.AddCallback(callback as IPartitionLoggingChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as ILoggerChange) | _subscriptionCallbacks.RemoveCallback(callback as ILoggerSubscriptionChange)
                | _partitionCallbacks.RemoveCallback(callback as IPartitionLoggingChange);
        }

        /// <summary>
        /// Sends the current state to one listener, once for each change interface it implements.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            (callback as ILoggerChange)?.LoggingChanged(this);
            (callback as ILoggerSubscriptionChange)?.LogSubscriptionChanged(this);
            (callback as IPartitionLoggingChange)?.PartitionLoggingChanged(this);
        }
    }
}
