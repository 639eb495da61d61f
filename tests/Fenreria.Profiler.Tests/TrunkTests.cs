/*
 * Builds a ProfilerRig for each test inside a using block, so it is disposed afterwards, and
 * probes its trunks with string keys through GetInterfaceX and GetInterface. The first test checks
 * that short literal keys and the ToString names of the interface enums return the very same
 * instance. It does so before and after ConnectBeamMaker brings up the raw-data trunk. The second
 * test registers change routers with the finder and with the data-source trunk, then selects the
 * first listed camera and then null. It checks the order of the notices and that the raw trunk
 * exists only while a source is selected.
 */
using System.Collections.Generic;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Profiler.Tests
{
    /// <summary>
    /// The application trunk answers the keys the shell's composition and the client's
    /// controllers ask for, in each spelling they use.
    /// </summary>
    [Collection("Profiler trunk")]
    public class TrunkTests
    {
        [Fact]
        public void Every_spelling_of_a_service_gives_the_one_service()
        {
            using (var rig = new ProfilerRig())
            {
                // Assert.Same checks reference identity, so each alias must return the same
                // object, not an equal one.
                Assert.Same(rig.DataSource.GetInterfaceX("SOURCE_SELECT_CONNECT"), rig.SourceSelect);
                Assert.Same(rig.DataSource.GetInterfaceX("CAPTURE"), rig.DataSource.GetInterfaceX(DataSourceInterfaces.ICaptureTrunk.ToString()));
                Assert.Same(rig.DataSource.GetInterfaceX("CONSUMER"), rig.DataSource.GetInterfaceX(DataSourceInterfaces.IHandleIncoming.ToString()));
                Assert.Same(rig.ResultEngine, rig.Trunk.GetInterfaceX("RESULT_ENGINE"));
                Assert.Same(rig.ResultEngine.GetInterfaceX("PARTITION_MANAGER"), rig.ResultEngine.GetInterfaceX(ResultEngineInterfaces.IProcessPartitionManagerTrunkLabel.ToString()));
                // The translator is reached through the trunk and hands back the same engine the
                // rig exposes, so both routes share one instance.
                var translator = rig.Trunk.GetInterface<IResultTranslator>(ResultEngineInterfaces.ResultTranslatorTrunk.ToString());
                Assert.Same(rig.ResultEngine, translator.GetInterfaceX(ResultTranslatorInterfaces.ResultEngine.ToString()));
                Assert.NotNull(rig.Trunk.GetInterface<IPersistSettings>(PersisterInterfaces.IPersistSettings.ToString()));
                // No raw-data trunk exists before a camera is connected, so every RawTrunk check
                // must come after ConnectBeamMaker.
                Assert.Null(rig.RawTrunk);

                rig.ConnectBeamMaker();

                Assert.Same(rig.RawTrunk.GetInterfaceX("RAW_DATA_SOURCE"), rig.RawTrunk.GetInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString()));
                Assert.Same(rig.RawTrunk.GetInterfaceX("EGB"), rig.RawTrunk.GetInterfaceX(RawDataSourceInterfaces.IEGB.ToString()));
                // The power-meter trunk answers under three keys: its interface name, the
                // POWERMETER_TRUNK literal and the PowerMeter name.
                var meters = rig.RawTrunk.GetInterface<ISupportGetInterfaceX>(PowerMeterInterfaces.ISupportInterfaceX.ToString());
                Assert.Same(meters, rig.RawTrunk.GetInterfaceX("POWERMETER_TRUNK"));
                Assert.Same(meters, rig.RawTrunk.GetInterfaceX(PowerMeterInterfaces.PowerMeter.ToString()));
                Assert.NotNull(meters.GetInterface<IPowerMeterSelectConnect>(PowerMeterInterfaces.PowerMeterSelectConnect.ToString()));
            }
        }

        /// <summary>
        /// The cameras are listed to the finder's listeners; selecting one tells the
        /// data-source trunk's listeners it is coming and then that it came, and the camera is on
        /// line. Deselecting releases it.
        /// </summary>
        [Fact]
        public void Listing_and_selecting_a_camera_is_told_through_the_data_source_trunk()
        {
            using (var rig = new ProfilerRig())
            {
                var finder = rig.DataSource.GetInterface<IDataSourceFinder>(DataSourceInterfaces.IDataSourceFinder.ToString());
                // Counts DataSourcesEnumerated notices; the later check expects exactly one for
                // the single EnumerateDataSources call.
                int enumerated = 0;
                var finderRouter = new Fenreria.Shared.Routers.DataSourceFinderChangeRouter();
                finderRouter.DataSourcesEnumerated += _ => enumerated++;
                // AddCallback returns true once the router is registered; without it no event
                // would reach the counters below.
                Assert.True(finder.AddCallback(finderRouter));
                var events = new List<string>();
                var router = new DataSourceChangeRouter();
                // Each handler reads SourceSelect.DataSourceInfo at the moment it fires, so the
                // recorded text shows what was selected at that point of the change.
                router.DSChanging += _ => events.Add("selecting " + rig.SourceSelect.DataSourceInfo);
                router.DSChanged += _ => events.Add("selected " + rig.SourceSelect.DataSourceInfo);
                Assert.True(rig.DataSource.AddCallback(router));

                // Only the first listed source is used; the later comparison with
                // LastEnumeratedDataSources requires that exactly this one camera was listed.
                var camera = finder.EnumerateDataSources()[0];
                rig.SourceSelect.SelectDataSource(camera);

                Assert.Equal(1, enumerated);
                Assert.Equal(finder.LastEnumeratedDataSources, new[] { camera });
                // The changing notice comes first and shows no source yet, and the changed notice
                // shows the new one, so listeners see the state before and after.
                Assert.Equal(new[] { "selecting ", "selected BeamMaker #BeamMaker" }, events);
                Assert.True(rig.RawTrunk.GetInterface<IRawDataSource>(RawDataSourceInterfaces.IRawDataSource.ToString()).IsOnline);
                Assert.Equal(new DSInfo("BeamMaker", "BeamMaker"), rig.SourceSelect.DataSourceInfo);

                // Selecting null deselects: the raw trunk is dropped and listeners get a last
                // changed notice with no source.
                rig.SourceSelect.SelectDataSource(null);

                Assert.Null(rig.RawTrunk);
                Assert.Equal("selected ", events[events.Count - 1]);
            }
        }
    }
}
