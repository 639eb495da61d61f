using System;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// A tool tip with a header and a description, both read only when the tool tip is shown.
    /// </summary>
    public class ContextualToolTip
    {
        public Lazy<string> Header { get; set; }

        public Lazy<string> Description { get; set; }
    }
}
