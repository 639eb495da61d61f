/*
 * Options class carrying a single settable FilePath named DefaultSetupPath.
 */
using EvsaLix.IO;

namespace Fenreria.UI.Client.Configuration
{
    public class SetupOptions
    {
        public FilePath DefaultSetupPath { get; set; }
    }
}
