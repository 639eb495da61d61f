/*
 * Checks which cameras the data-source trunk's finder lists. The finder that the trunk hands out
 * lists only the data server's BeamMaker camera. A BeamPeekDataSourceFinder built over the fake
 * Computer finder drops SP620U from three cameras until an AnyCamera DWORD in the local-machine
 * registry lets all three through. The test creates that key and then deletes it again.
 */
using System.Collections.Generic;
using System.Linq;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;
using Microsoft.Win32;
using Xunit;

namespace BeamPeek.Tests
{
    /// <summary>
    /// xUnit runs the tests of one named collection one after another, so this test never shares
    /// the trunk or the camera with a test running at the same time.
    /// </summary>
    [Collection("BeamPeek trunk")]
    public class CameraListTests
    {
        private const string AnyCameraKey = @"SOFTWARE\Fenreria\BeamXXX";

        /// <summary>
        /// The trunk's finder lists the software camera of the data server; over a computer with
        /// another model too, it keeps the supported models unless the registry allows any camera.
        /// </summary>
        [Fact]
        public void The_camera_list_keeps_only_supported_models_unless_the_registry_allows_any_camera()
        {
            using (var rig = new BeamPeekRig())
            {
                var trunkFinder = rig.DataSource.GetInterface<IDataSourceFinder>("DS_FINDER");
                Assert.IsType<BeamPeekDataSourceFinder>(trunkFinder);
                Assert.Equal("BeamMaker", trunkFinder.EnumerateDataSources().Single().DataSourceName);
            }

            // The wrapped finder reports these three cameras in this order, and the next assertion
            // expects the kept ones in the same order.
            var finder = new BeamPeekDataSourceFinder(new Computer(new DSInfo("BeamMaker", "BeamMaker"), new DSInfo("SP620U", "1001"), new DSInfo("SP932U", "2002")));
            Assert.Equal(new[] { "BeamMaker", "SP932U" }, finder.EnumerateDataSources().Select(ds => ds.DataSourceName));

            // The using block disposes the key, which writes the value out before the same finder
            // enumerates again.
            using (var key = Registry.LocalMachine.CreateSubKey(AnyCameraKey))
                key.SetValue("AnyCamera", 1, RegistryValueKind.DWord);
            try
            {
                // The same finder object gives three here and two above, so it checks the registry
                // on each enumeration and does not keep its first answer.
                Assert.Equal(3, finder.EnumerateDataSources().Count);
            }
            finally
            {
                // Deleting in finally keeps a failed assertion from leaving any-camera mode on for
                // later tests.
                Registry.LocalMachine.DeleteSubKey(AnyCameraKey);
            }
        }

        /// <summary>
        /// A computer with the given cameras.
        /// </summary>
        private class Computer : IDataSourceFinder
        {
            /// <summary>
            /// Both EnumerateDataSources overloads and LastEnumeratedDataSources hand out this one
            /// list, whatever computer is asked for.
            /// </summary>
            private readonly List<IDSInfo> _cameras;

            public Computer(params IDSInfo[] cameras)
            {
                _cameras = cameras.ToList();
            }

            public IReadOnlyList<IDSInfo> LastEnumeratedDataSources => _cameras;

            public IList<string> EnumerateComputersOnNetwork(string domain) => new List<string>();

            public IList<IDSInfo> EnumerateDataSources() => _cameras;

            public IList<IDSInfo> EnumerateDataSources(string computer) => _cameras;

            /// <summary>
            /// Registration is refused and EventRefresh does nothing, so the finder under test gets
            /// no server-change notices from this fake.
            /// </summary>
            public bool AddCallback(IServerChange callback) => false;

            public bool RemoveCallback(IServerChange callback) => false;

            public void EventRefresh(IServerChange callback)
            {
            }
        }
    }
}
