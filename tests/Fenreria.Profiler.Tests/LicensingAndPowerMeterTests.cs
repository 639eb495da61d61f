/*
 * Checks, on the connected software camera, that its trunk offers no licence interface and that
 * every key tried fails both the demo and the licence checks, then that its power meters can be
 * listed, one selected and its configuration reached. Interfaces come from the rig's camera trunk
 * by string keys, and change routers turn callbacks into events that the tests record. The
 * collection attribute keeps both tests from running in parallel with other classes in the same
 * xUnit collection.
 */
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Application;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Profiler.Tests
{
    /// <summary>
    /// The selected camera's licence and power meters.
    /// </summary>
    [Collection("Profiler trunk")]
    public class LicensingAndPowerMeterTests
    {
        /// <summary>
        /// The software camera has no licence of its own; a key for it is refused, as a demo, for
        /// the SP928 model and for its own model alike.
        /// </summary>
        [Fact]
        public void A_licence_key_is_refused()
        {
            using (var rig = new ProfilerRig())
            {
                // The camera must be selected first: RawTrunk is looked up through the data source
                // on each access and resolves to the selected camera's trunk.
                rig.ConnectBeamMaker();
                var camera = rig.RawTrunk.GetInterface<IRawDataSource>(RawDataSourceInterfaces.RawDataSourceTopInterface.ToString()).DataSourceInfo;

                // A false TryGetInterface shows that the camera trunk has no licence interface at
                // all.
                Assert.False(rig.RawTrunk.TryGetInterface(RawDataSourceInterfaces.RawDataSourceLicense.ToString(), out IRawDataSourceLicense _));
                foreach (var key in new[] { "ABCDEFGH", "00000000", "1A2B3C4D" })
                {
                    // GetDemoPeriod derives a period from key, model and serial, and
                    // ValidateDemoDate must reject it, so none of the three keys gives a running
                    // demo.
                    Assert.False(Cryptography.ValidateDemoDate(Cryptography.GetDemoPeriod(key, camera.ModelNumber, camera.SerialNumber), out _));
                    // This checks the key against a different model with the trunk's own
                    // application type.
                    Assert.False(Cryptography.IsLicensed(key, "SP928", camera.SerialNumber, "SALT_PLACEHOLDER", rig.Trunk.ApplicationInfo.ApplicationType));
                    // This checks it against the camera's own model with the BeamGage application
                    // type, which must be refused as well.
                    Assert.False(Cryptography.IsLicensed(key, camera.ModelNumber, camera.SerialNumber, "SALT_PLACEHOLDER", ApplicationTypes.BeamGage));
                }
            }
        }

        /// <summary>
        /// The camera's power meters: the enumerator tells the meters of every driver, selecting
        /// one tells the select-connect's listeners, and the meter's configuration is reached by
        /// its driver's file name and tells its wavelength.
        /// </summary>
        [Fact]
        public void The_camera_lists_its_power_meters_and_connects_one()
        {
            using (var rig = new ProfilerRig())
            {
                rig.ConnectBeamMaker();
                // The power meter sub-trunk hangs off the camera trunk, and both the enumerator
                // and the select-connect are taken from it.
                var meters = rig.RawTrunk.GetInterface<ICoreLogicTrunk>(PowerMeterInterfaces.PowerMeter.ToString());
                var enumerator = meters.GetInterface<IPowerMeterEnumerator2>(PowerMeterInterfaces.PowerMeterEnumerator.ToString());
                var selectConnect = meters.GetInterface<IPowerMeterSelectConnect>(PowerMeterInterfaces.PowerMeterSelectConnect.ToString());
                // Each enumeration event appends its whole list, so listed.Single() below also
                // proves that exactly one enumeration was reported.
                var listed = new List<IList<IPMInfo>>();
                var enumeratorRouter = new PowerMeterEnumeratorChangeRouter();
                enumeratorRouter.PowerMetersEnumerated += m => listed.Add(m);
                enumerator.AddCallback(enumeratorRouter);
                var selected = new List<string>();
                var meterRouter = new PowerMeterChangeRouter();
                // The sender is cast back to the select-connect; the null-conditional records null
                // while no meter is selected.
                meterRouter.PMChanged += s => selected.Add(((IPowerMeterSelectConnect)s).SelectedPowerMeterInfo?.SerialNumber);
                selectConnect.AddCallback(meterRouter);
                // The finally block disconnects the meter even when an assertion throws, so the
                // next test in the collection starts with none connected.
                try
                {
                    var found = enumerator.EnumeratePowerMeters();
                    // Single throws if serial 67890 is missing or listed twice.
                    selectConnect.SelectPowerMeter(found.Single(m => m.SerialNumber == "67890"));

                    // The enumerated list must hold 12345 then 67890, in that order.
                    Assert.Equal(new[] { "12345", "67890" }, listed.Single().Select(m => m.SerialNumber));
                    Assert.Contains("67890", selected);
                    // The selected meter's FileName is the key of its driver's trunk, whose Config
                    // interface supports callbacks.
                    var config = meters.GetInterface<ICoreLogicTrunk>(selectConnect.SelectedPowerMeterInfo.FileName).GetInterface<ISupportServerChange>(PowerMeterInterfaces.Config.ToString());
                    string wavelength = null;
                    var configRouter = new PowerMeterChangeRouter();
                    configRouter.WavelengthChange += s => wavelength = ((IPowerMeterConfig)s).WaveLength;
                    Assert.True(config.AddCallback(configRouter));
                    // EventRefresh pushes the current state to the router, so WavelengthChange
                    // fires without any setting being changed.
                    config.EventRefresh(configRouter);
                    Assert.NotNull(wavelength);
                    Assert.Equal(((IPowerMeterConfig)config).WaveLength, wavelength);
                }
                finally
                {
                    selectConnect.Disconnect();
                }
            }
        }
    }
}
