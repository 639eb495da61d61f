using System;
using System.Collections.Generic;
using System.Linq;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// A kind of file a file dialog offers: its description and extensions (without the dot).
    /// </summary>
    public sealed class FileFilter
    {
        public FileFilter(string description, params string[] extensions)
        {
            Description = description;
            Extensions = (extensions ?? new string[0]).Select(e => e.TrimStart('.')).ToArray();
        }

        public string Description { get; }

        public IReadOnlyList<string> Extensions { get; }

        /// <summary>
        /// True when the extension (with or without its dot) is one of the filter's, ignoring case.
        /// </summary>
        public bool Matches(string extension)
        {
            var bare = (extension ?? string.Empty).TrimStart('.');
            return Extensions.Any(e => string.Equals(e, bare, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The filter as a file dialog takes it, e.g. "Data (*.a;*.b)|*.a;*.b".
        /// </summary>
        public override string ToString()
        {
            var patterns = string.Join(";", Extensions.Select(e => "*." + e));
            return $"{Description} ({patterns})|{patterns}";
        }
    }
}
