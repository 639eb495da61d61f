using System.Windows;
using EvsaLix.Composition;
using EvsaLix.UI.Views;

namespace BeamPeek.UI.Composition
{
	public class BeamPeekWpfInitializer : IWpfInitializer
	{
		/// <summary>
		/// Loads the BeamPeek.xaml resource dictionary from this assembly and merges it into the
		/// application's resources.
		/// </summary>
		public void Initialize(Application application)
		{
			var theme = XamlHelper.LoadResourceDictionary(typeof(BeamPeekWpfInitializer).Assembly.GetResourceUri(@"Templates/BeamPeek.xaml"));
			application.Resources.MergeResources(theme);
		}
	}
}
