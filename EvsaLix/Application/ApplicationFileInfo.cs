using System;
using System.Collections.Generic;
using System.Linq;

namespace EvsaLix.Application
{
    /// <summary>
    /// A kind of file a program saves and opens: what it is called and its extensions (without
    /// the dot), the one it saves first.
    /// </summary>
    [Serializable]
    public sealed class ApplicationFileInfo
    {
        public ApplicationFileInfo(string description, params string[] extensions)
        {
            Description = description;
            Extensions = extensions?.ToArray() ?? new string[0];
        }

        public string Description { get; }

        /// <summary>
        /// Every extension the program opens as this kind of file, the primary one first.
        /// </summary>
        public IReadOnlyList<string> Extensions { get; }

        /// <summary>
        /// The extension the program saves with; null when the program has no such file.
        /// </summary>
        public string PrimaryExtension => Extensions.FirstOrDefault();
    }
}
