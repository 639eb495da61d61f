/*
 * Configures the main window to show in the taskbar, size manually rather than to its content, and
 * stay at least 800 by 600.
 */
using System;
using System.Windows;
using EvsaLix.Application;
using EvsaLix.Composition;
using EvsaLix.UI;

namespace BeamPeek.UI.Composition
{
	public sealed class BeamPeekWindowInitializer : IWpfWindowInitializer
	{
		private readonly IApplicationInfo _applicationInfo;

		public BeamPeekWindowInitializer(IApplicationInfo applicationInfo)
		{
			_applicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
		}

		public void Initialize(Window window)
		{
			window.ShowInTaskbar = true;
			window.SizeToContent = SizeToContent.Manual;
			window.MinWidth = 800;
			window.MinHeight = 600;
		}
	}
}
