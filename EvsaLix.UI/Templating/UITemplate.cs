using System;

namespace EvsaLix.UI.Templating
{
    /// <summary>
    /// A page template: the XAML resource, named by a pack URI, that lays out a page. The XAML is
    /// loaded only when the page is built.
    /// </summary>
    public sealed class UITemplate
    {
        private UITemplate(Uri source)
        {
            Source = source;
        }

        public Uri Source { get; }

        public static UITemplate FromUri(Uri source)
        {
            return new UITemplate(source ?? throw new ArgumentNullException(nameof(source)));
        }
    }
}
