/*
 * Checks that the DriverManager assembly carries the resources its code refers to. One test lists
 * the keys of the compiled WPF resource stream. It matches them against every
 * "/DriverManager;component/..." path quoted in the project's .cs sources. The other test loads
 * three user-note resources as byte arrays and checks that each looks like a PDF file.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Launchers.Tests
{
    public class DriverManagerResourceTests
    {
        /// <summary>
        /// The series' types need WPF to load, which Mono lacks, so the image names are read from
        /// their source. WPF finds a component resource by its lower-cased path.
        /// </summary>
        [Fact]
        public void EveryCameraSeriesImage_IsBuiltUnderTheNameTheSeriesAsksFor()
        {
            string[] built;
            // Each key is a resource path as the build stored it, and the source paths are
            // lower-cased before they are compared with these keys.
            using (var reader = new ResourceReader(Assembly.Load("DriverManager").GetManifestResourceStream("DriverManager.g.resources")))
            {
                built = reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
            }
            var asked = Directory.GetFiles(Path.Combine(LauncherRun.RepositoryRoot(), "DriverManager", "src"), "*.cs")
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), "\"/DriverManager;component/([^\"]+)\"").Cast<Match>())
                .Select(match => match.Groups[1].Value.ToLowerInvariant())
                .ToList();

            // Pinning the count means a pattern that finds fewer paths fails here, instead of
            // passing with fewer checks.
            Assert.Equal(21, asked.Count);
            Assert.All(asked, name => Assert.Contains(name, built));
        }

        [Fact]
        public void UserNotes_ArePdfDocuments()
        {
            var resources = new ResourceManager("DriverManager.Properties.Resources", Assembly.Load("DriverManager"));
            foreach (var name in new[] { "BUL_0011", "UserNotesforGigECameras", "UserNotesforXEVACameras" })
            {
                // ASCII decoding is enough because only ASCII markers are checked; bytes outside
                // ASCII decode to '?' and cannot match them.
                var text = Encoding.ASCII.GetString((byte[])resources.GetObject(name));
                Assert.StartsWith("%PDF-", text);
                Assert.Contains("/Type /Page ", text);
                // The file must end with %%EOF and a single line feed; a carriage return before
                // the line feed would fail this check.
                Assert.EndsWith("%%EOF\n", text);
            }
        }
    }
}
