using System.Globalization;
using System.Reflection;
using System.Resources;
using EvsaLix.UI;

namespace Fenreria.UI.Shell.Composition.Tests
{
    /// <summary>
    /// Under Mono a ResourceManager over EvsaLix.UI fails: it reads the assembly's attributes for
    /// the neutral language, and one of them ([ThemeInfo]) is WPF's PresentationFramework, which
    /// Mono lacks. The texts the view models show (SPResource) are read here straight from the
    /// assembly's embedded resources instead.
    /// </summary>
    internal sealed class MonoTexts : ResourceManager
    {
        private static readonly object Gate = new object();
        private readonly ResourceSet _texts;

        private MonoTexts()
        {
            var assembly = typeof(SPResource).Assembly;
            _texts = new ResourceSet(assembly.GetManifestResourceStream(typeof(SPResource).FullName + ".resources"));
        }

        public static void Use()
        {
            lock (Gate)
            {
                var field = typeof(SPResource).GetField("resourceMan", BindingFlags.NonPublic | BindingFlags.Static);
                if (!(field.GetValue(null) is MonoTexts))
                    field.SetValue(null, new MonoTexts());
            }
        }

        public override string GetString(string name) => _texts.GetString(name);

        public override string GetString(string name, CultureInfo culture) => _texts.GetString(name);
    }
}
