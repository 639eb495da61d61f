/*
 * Each test builds a fresh BeamPeekRig and drives the instrument in one of two ways: start-up
 * through the initializer, or an explicit connect and disconnect through the connector. It then
 * reads the connected device, the data source, the power meter, the result engine and the error
 * log to check the outcome. Start-up picks its instrument from the hardware trunk's ENUMERATOR,
 * which one test replaces so that only a held device is listed. A failure is checked by the error
 * it leaves in the log. The rig is disposed at the end of each test.
 */
using System.Collections.Generic;
using System.Linq;
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.Common;
using BeamPeek.Interfaces.Hardware;
using BeamPeekCommon;
using BeamPeekHardware;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Source.BeamMaker;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace BeamPeek.Tests
{
    /// <summary>
    /// Start-up connection and explicit connect/disconnect of the instrument simulator, its
    /// software camera and its power meter. The tests share the in-process data server and the
    /// simulated meters, so they run one at a time.
    /// </summary>
    [Collection("BeamPeek trunk")]
    public class ConnectionTests
    {
        [Fact]
        public void Start_up_connects_the_one_free_instrument_with_its_camera_and_power_meter()
        {
            using (var rig = new BeamPeekRig())
            {
                // Initialize returns its status and also keeps it in ConnectionStatus, so both are
                // checked to show they agree.
                var status = rig.Initializer.Initialize();

                Assert.Equal(InitStatus.Connected, status);
                Assert.Equal(InitStatus.Connected, rig.Initializer.ConnectionStatus);
                // The device, the camera source and the power meter each report a fixed serial, so
                // one check per part shows all three were brought up. The empty error log shows
                // none of them failed on the way.
                Assert.Equal("000000", rig.Connector.ConnectedDevice.SN);
                Assert.Equal("BeamMaker", rig.SourceSelect.DataSourceInfo.SerialNumber);
                Assert.Equal("12345", rig.PowerMeter.SelectedPowerMeterInfo.SerialNumber);
                Assert.Equal(0, rig.ErrorLog.Count);
            }
        }

        [Fact]
        public void With_no_instrument_free_start_up_connects_nothing_and_says_so()
        {
            using (var rig = new BeamPeekRig())
            {
                ((ICoreLogicTrunk)rig.Hardware).AddInterfaceX("ENUMERATOR", new InstrumentsInUse());

                // The enumerator is swapped in before Initialize, so start-up sees only the held
                // instrument and leaves both the connector and the data source empty.
                Assert.Equal(InitStatus.NoConnection, rig.Initializer.Initialize());
                Assert.Null(rig.Connector.ConnectedDevice);
                Assert.Null(rig.SourceSelect.DataSourceInfo);
            }
        }

        /// <summary>
        /// The offsets the instrument holds reach the calibration results; an explicit disconnect
        /// releases device, camera and meter without reporting a loss.
        /// </summary>
        [Fact]
        public void Connect_puts_the_calibration_offsets_in_the_results_and_disconnect_releases_everything()
        {
            using (var rig = new BeamPeekRig())
            {
                // Single() fails the test unless the enumerator lists exactly one simulator. The
                // offsets are set on it before Connect, so it is the connect step that carries
                // them into the results.
                var simulator = rig.Hardware.GetInterface<IBPEnumerator>("ENUMERATOR").Enumerate().OfType<SimulatorInfo>().Single();
                simulator.XOffset = 1.25;
                simulator.FocalPlaneOffset = "70.5";

                Assert.True(rig.Connector.Connect(simulator));
                Assert.Same(simulator, rig.Connector.ConnectedDevice);
                Assert.Equal(1.25, rig.ResultEngine.GetInterface<IResult>("Results.OpticalAxisX").Value);
                Assert.Equal(2.5, rig.ResultEngine.GetInterface<IResult>("Results.OpticalAxisY").Value);
                // FocalPlaneOffset is held on the simulator as the string "70.5" and reaches the
                // result engine as the number 70.5.
                Assert.Equal(70.5, rig.ResultEngine.GetInterface<IResult>("Results.FocalPlaneOffset").Value);
                var meterApi = rig.SourceSelect.RawDataSourceTrunk.GetInterface<ISupportGetInterfaceX>("POWERMETER_TRUNK")
                    .GetInterface<IMivelinComLMAPI>("MIVELIN_COM_LM_API");
                // The meter API is reached through the raw data source's power-meter trunk. The
                // same handle is checked again after Disconnect to show the meter was closed.
                Assert.True(meterApi.DeviceIsOpen());

                rig.Connector.Disconnect();

                // Disconnect clears the connector, the device and the data source, clears the
                // simulator's in-use mark and closes the meter. Unlike a camera loss, it logs no
                // error.
                Assert.Null(rig.Connector.ConnectedDevice);
                Assert.Null(rig.Device.CurrentDevice);
                Assert.False(simulator.InUse);
                Assert.Null(rig.SourceSelect.DataSourceInfo);
                Assert.False(meterApi.DeviceIsOpen());
                Assert.Equal(0, rig.ErrorLog.Count);
            }
        }

        [Fact]
        public void A_camera_going_offline_disconnects_the_instrument()
        {
            using (var rig = BeamPeekRig.Connected())
            {
                var camera = (BeamMakerCamera)rig.SourceSelect.RawDataSourceTrunk.GetInterface<IRawDataSource>("RAW_DATA_SOURCE");

                // Only the camera is taken offline. The checks that follow show the loss spreads
                // to the connector, the device and the data source, and is logged as exactly one
                // UNEXPECTED_DISCONNECT.
                camera.IsOnline = false;

                Assert.Null(rig.Connector.ConnectedDevice);
                Assert.Null(rig.Device.CurrentDevice);
                Assert.Null(rig.SourceSelect.DataSourceInfo);
                Assert.Equal(ErrorID.UNEXPECTED_DISCONNECT, rig.ErrorLog.AllErrors.Single().Err);
            }
        }

        [Fact]
        public void An_instrument_whose_camera_is_not_found_does_not_connect()
        {
            using (var rig = new BeamPeekRig())
            {
                // This is a new SimulatorInfo whose camera serial the software camera does not
                // report. Connect returns false and logs CLIENT_CONNECT rather than throwing.
                var simulator = new SimulatorInfo { CameraSerial = "SP932U-0042" };

                Assert.False(rig.Connector.Connect(simulator));

                Assert.Null(rig.Connector.ConnectedDevice);
                Assert.Null(rig.Device.CurrentDevice);
                Assert.Equal(ErrorID.CLIENT_CONNECT, rig.ErrorLog.LastError.Err);
            }
        }

        /// <summary>
        /// Lists only an instrument another program holds.
        /// </summary>
        private class InstrumentsInUse : IBPEnumerator
        {
            public IList<IBPInfo> Enumerate() => new List<IBPInfo> { new BPInfo(null, "Device In Use", string.Empty, true) };
        }
    }
}
