/*
 * Runs one step after the shell's own background runner, so the shell and its main window view
 * model already exist. It reaches the window's data context and, when the content is a ribbon
 * host, installs BeamPeekDockLayoutScrubber on its dock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.ViewModels.Ribbon;
using EvsaLix.UI.Views;

namespace BeamPeek.UI.Composition
{
	// Used to add BeamPeek specific setting to the DevExpress Layout Manager
	public class BeamPeekShellFinalizer : IBackgroundRunner
	{
		private readonly IShell _shell;

		public BeamPeekShellFinalizer(IShell shell)
		{
			_shell = shell ?? throw new ArgumentNullException(nameof(shell));
		}

		public Sequence Sequence { get; } = BackgroundRunnerSequences.Shell + 1;

		public Task StartAsync(IProgressChangeHandler progressChangeHandler, CancellationToken cancellationToken)
		{
			// If the data context is not a WindowViewModel, or its content is not a
			// RibbonHostViewModel, nothing changes; the work completes synchronously.
			_shell.TryPerformOnDataContext((WindowViewModel vm) =>
			{
				if (!(vm.Content is RibbonHostViewModel rhvm))
					return;

				rhvm.Dock.LayoutScrubber = new BeamPeekDockLayoutScrubber();
			});

			return Task.CompletedTask;
		}

		public Task StopAsync(CancellationToken cancellationToken)
		{
			return Task.CompletedTask;
		}
	}
}
