using System;
using System.Reflection;
using System.Windows;

namespace EvsaLix.UI.Views
{
    public static class XamlHelper
    {
        /// <summary>
        /// Loads the resource dictionary compiled into an assembly at the pack URI.
        /// </summary>
        public static ResourceDictionary LoadResourceDictionary(Uri source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new ResourceDictionary { Source = source };
        }

        /// <summary>
        /// The pack URI of a XAML resource compiled into the assembly, e.g. "Templates/X.xaml".
        /// </summary>
        public static Uri GetResourceUri(this Assembly assembly, string relativePath)
        {
            if (assembly == null) throw new ArgumentNullException(nameof(assembly));
            return new Uri($"pack://application:,,,/{assembly.GetName().Name};component/{relativePath.TrimStart('/')}", UriKind.Absolute);
        }

        /// <summary>
        /// Adds the dictionary to the merged dictionaries, so its resources are found from here.
        /// </summary>
        public static void MergeResources(this ResourceDictionary resources, ResourceDictionary dictionary)
        {
            if (resources == null) throw new ArgumentNullException(nameof(resources));
            if (dictionary == null) throw new ArgumentNullException(nameof(dictionary));
            resources.MergedDictionaries.Add(dictionary);
        }

        /// <summary>
        /// Loads the XAML component at the pack URI (absolute "pack://application:,,,/…" or
        /// relative "/Assembly;component/…").
        /// </summary>
        internal static object LoadComponent(Uri source)
        {
            var relative = source.IsAbsoluteUri ? new Uri(source.AbsolutePath, UriKind.Relative) : source;
            return System.Windows.Application.LoadComponent(relative);
        }
    }
}
