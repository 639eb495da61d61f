/*
 * Returns every dock layout unchanged and offers an empty default layout.
 */
using System.Windows;
using System.Windows.Threading;
using EvsaLix.UI.Docking;

namespace BeamPeek.UI.Composition
{
	public class BeamPeekDockLayoutScrubber : IDockLayoutScrubber
	{
		public string DefaultLayout { get; } = string.Empty;

		public string ScrubLayout(string layout)
		{
			return layout;
		}
	}
}
