using System;
using System.Diagnostics;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// Starts processes through <see cref="Process"/>, with the options the caller sets.
    /// </summary>
    public sealed class ProcessExecutor : IProcessExecutor
    {
        public void Start(ExecutableProcess process, Action<ProcessStartOptions> configure = null)
        {
            if (process == null) throw new ArgumentNullException(nameof(process));
            var options = new ProcessStartOptions();
            configure?.Invoke(options);
            var startInfo = new ProcessStartInfo(process.Path)
            {
                UseShellExecute = options.UseShellExecute,
                CreateNoWindow = !options.ShowWindow,
                WindowStyle = options.ShowWindow ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden,
            };

            // A document opened through the shell may hand back no process of its own.
            Process.Start(startInfo)?.Dispose();
        }
    }
}
