/*
 * Exercises the hardware trunk and the parts it hands out by key: device, enumerator, port
 * injector and error log. Devices connect either to the simulator the enumerator offers or to a
 * fake serial port. Routers attached before connecting count the events the device raises, and the
 * polling test waits on wait handles with a five-second limit. Other tests cover error log
 * callback rules, the way each key's part is cached, and restoring the device from a saved state
 * with a type check.
 */
using System;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading;
using BeamPeek.Interfaces.Common;
using BeamPeek.Interfaces.Hardware;
using BeamPeekCommon;
using BeamPeekCommon.Routers;
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace BeamPeekHardware.Tests
{
    public class HardwareTrunkTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the registry is prepared before every
        /// test.
        /// </summary>
        public HardwareTrunkTests()
        {
            TestRegistry.EnsurePrepared();
        }

        /// <summary>
        /// The hardware trunk as the application trunk hands it out: with its error log added.
        /// </summary>
        private static BeamPeekHardwareCLT NewTrunk()
        {
            // The error log must be added before the device is requested. Without it, asking for
            // DEVICE throws InvalidOperationException, as the last trunk test expects.
            var trunk = new BeamPeekHardwareCLT();
            trunk.AddInterfaceX("ERROR_LOG", new ErrorLog());
            return trunk;
        }

        /// <summary>
        /// Connects the trunk's device, with a router listening, to the simulator the enumerator
        /// offers.
        /// </summary>
        private static IBPDevice ConnectToSimulator(Action<DeviceRouter> listen, out SimulatorInfo simulator)
        {
            // The router is wired up before Connect, so it also sees the connection change raised
            // by the connection itself. That is why the connect test counts exactly one.
            var router = new DeviceRouter();
            listen(router);
            var trunk = NewTrunk();
            // Single() requires exactly one simulator among the enumerated entries.
            simulator = trunk.GetInterface<IBPEnumerator>("ENUMERATOR").Enumerate().OfType<SimulatorInfo>().Single();
            var device = trunk.GetInterface<IBPDevice>("DEVICE");
            Assert.True(device.AddCallback(router));
            Assert.True(device.Connect(simulator));
            return device;
        }

        [Fact]
        public void Enumerator_lists_a_busy_port_as_in_use_then_the_simulator()
        {
            var trunk = NewTrunk();
            // BusyPort throws UnauthorizedAccessException on Open. The enumerator is expected to
            // list that port as in use, with SN "Device In Use", ahead of the simulator instead of
            // failing.
            trunk.GetInterface<IPortInjector>("PORT_INJECTOR").SerialPort = new BusyPort();

            var found = trunk.GetInterface<IBPEnumerator>("ENUMERATOR").Enumerate();

            Assert.Equal(2, found.Count);
            Assert.True(found[0].InUse);
            Assert.Equal("Device In Use", found[0].SN);
            Assert.Equal(TestRegistry.BusyPortName, found[0].Port.PortName);
            Assert.IsType<SimulatorInfo>(found[1]);
            Assert.False(found[1].InUse);
        }

        [Fact]
        public void Device_connects_to_the_simulator_reads_its_information_and_disconnects()
        {
            var connectionChanges = 0;
            var device = ConnectToSimulator(r => r.ConnectionChange += sender => connectionChanges++, out var simulator);

            // Connecting marks the simulator as in use, and disconnecting clears both that flag
            // and CurrentDevice.
            Assert.True(simulator.InUse);
            Assert.Equal(1, connectionChanges);
            Assert.Equal("000000", device.SN);
            Assert.Equal("BeamMaker", device.Camera);
            Assert.Equal("12345", device.PowerMeter);
            Assert.Equal("BPSimulator", device.ID);
            Assert.Equal("660", device.Wavelength);
            Assert.Equal(BeamWidthBasisType.D4Sigma, device.BeamwidthBasis);
            // The expected text is built with double.ToString, so it uses the current culture's
            // decimal separator, just as the device's reading does.
            Assert.Equal(3.5.ToString(), device.XOffset);
            Assert.Equal(2.5.ToString(), device.YOffset);
            Assert.Equal("69.5", device.FocalPlaneOffset);
            Assert.Equal(TempIndicator.NORMAL, device.BodyTemperature);

            device.Disconnect();

            Assert.False(simulator.InUse);
            Assert.Null(device.CurrentDevice);
        }

        [Fact]
        public void Device_polls_the_temperatures_each_second_and_reports_a_change()
        {
            // This test connects to HotInstrumentPort, which replies "*warning" to body queries
            // and "*over" to camera queries. Those replies are expected to become FAN and Hot.
            var device = NewTrunk().GetInterface<IBPDevice>("DEVICE");
            var router = new DeviceRouter();
            var bodyChanged = new ManualResetEventSlim();
            var cameraChanged = new ManualResetEventSlim();
            // Each handler sets its wait handle only once the reading has the expected value, so
            // earlier changes do not satisfy the wait.
            router.BodyTempChange += sender => { if (device.BodyTemperature == TempIndicator.FAN) bodyChanged.Set(); };
            router.CameraTempChange += sender => { if (device.CameraTemperature == TempIndicator.Hot) cameraChanged.Set(); };
            device.AddCallback(router);

            Assert.True(device.Connect(new BPInfo(new HotInstrumentPort(), "1", "Probe")));
            try
            {
                // The 5000 ms limit allows several one-second polls. A timeout returns false and
                // fails the test.
                Assert.True(bodyChanged.Wait(5000));
                Assert.True(cameraChanged.Wait(5000));
            }
            finally
            {
                // Disconnecting in finally stops the polling even when a wait fails.
                device.Disconnect();
            }
        }

        [Fact]
        public void Device_writes_alias_wavelength_basis_and_offsets_to_the_instrument()
        {
            var idChanges = 0;
            var device = ConnectToSimulator(r => r.IdChange += sender => idChanges++, out var simulator);

            // An alias with a space is invalid, so it is not written and no IdChange is raised.
            device.ID = "Lab 2";
            Assert.Equal("BPSimulator", simulator.BeamPeekID);
            Assert.Equal(0, idChanges);

            device.ID = "Lab2";
            Assert.Equal("Lab2", simulator.BeamPeekID);
            Assert.Equal("Lab2", device.CurrentDevice.ID);
            Assert.Equal(1, idChanges);

            device.Wavelength = "1064";
            Assert.Equal("1064", simulator.Wavelength);

            // The basis reaches the instrument as the text "PerPeak" and reads back as
            // PercentOfPeak.
            device.BeamwidthBasis = BeamWidthBasisType.PercentOfPeak;
            Assert.Equal("PerPeak", simulator.BWBasis);
            Assert.Equal(BeamWidthBasisType.PercentOfPeak, device.BeamwidthBasis);

            // Offsets are passed as text and stored as numbers, so "4" becomes 4 and "-2" becomes
            // -2.
            device.SetXYOffset("4", "-2");
            Assert.Equal(4, simulator.XOffset);
            Assert.Equal(-2, simulator.YOffset);
            device.Disconnect();
        }

        /// <summary>
        /// Covers the boundaries of the rule: 20 characters pass and 21 fail, while an empty alias,
        /// a space and a hyphen all fail.
        /// </summary>
        [Theory]
        [InlineData("Lab2", true)]
        [InlineData("ABCDEFGHIJKLMNOPQRST", true)]
        [InlineData("", false)]
        [InlineData("Lab 2", false)]
        [InlineData("ABCDEFGHIJKLMNOPQRSTU", false)]
        [InlineData("Lab-2", false)]
        public void Alias_is_one_to_twenty_letters_or_digits(string alias, bool valid)
        {
            Assert.Equal(valid, BPDevice.IsAliasValid(alias));
        }

        [Fact]
        public void Error_log_records_an_error_and_notifies_its_listeners()
        {
            var log = NewTrunk().GetInterface<IErrorLog>("ERROR_LOG");
            var router = new ErrorRouter();
            object notifiedBy = null;
            var countSeen = 0;
            // The handler captures the sender and the count at the moment of notification, which
            // shows that the entry is stored before listeners are told.
            router.ErrorOccurrance += sender => { notifiedBy = sender; countSeen = log.Count; };
            Assert.True(log.AddCallback(router));

            log.Log(ErrorID.BPCONNFAIL, "port busy");

            Assert.Same(log, notifiedBy);
            Assert.Equal(1, countSeen);
            Assert.Equal(ErrorID.BPCONNFAIL, log.LastError.Err);
            Assert.Equal("port busy", log.LastError.Description);
        }

        [Fact]
        public void Error_log_callbacks_refuse_wrong_type_and_duplicates_and_outlive_failing_listeners()
        {
            var log = new ErrorLog();
            var failing = new ErrorRouter();
            failing.ErrorOccurrance += sender => throw new InvalidOperationException();
            var vanished = new ErrorRouter();
            vanished.ErrorOccurrance += sender => throw new RemotingException();
            var listener = new ErrorRouter();
            var calls = 0;
            listener.ErrorOccurrance += sender => calls++;

            // A DeviceRouter is not an error router, so it is refused. Adding the same listener a
            // second time is refused too.
            Assert.False(log.AddCallback(new DeviceRouter()));
            Assert.All(new[] { failing, vanished, listener }, router => Assert.True(log.AddCallback(router)));
            Assert.False(log.AddCallback(listener));

            // Listeners that throw InvalidOperationException or RemotingException do not stop a
            // later listener from being called exactly once.
            log.Log(ErrorID.Generic, "first");
            Assert.Equal(1, calls);
            Assert.True(log.RemoveCallback(failing));
            // The failing listener is still registered, but the one that threw RemotingException
            // is expected to have been dropped during Log, so removing it returns false.
            Assert.False(log.RemoveCallback(vanished));

            Assert.True(log.RemoveCallback(listener));
            Assert.False(log.RemoveCallback(listener));
            // Once removed, the listener is not called again and the count stays at 1.
            log.Log(ErrorID.Generic, "second");
            Assert.Equal(1, calls);
        }

        [Fact]
        public void Hardware_trunk_builds_each_part_once_and_nothing_for_an_unknown_key()
        {
            var trunk = NewTrunk();

            Assert.IsType<BPDevice>(trunk.GetInterfaceX("DEVICE"));
            // DEVICE is cached per trunk, while PORT_COMMUNICATOR is built anew on each request.
            // An unknown key gives null from GetInterfaceX and false from TryGetInterface.
            Assert.Same(trunk.GetInterfaceX("DEVICE"), trunk.GetInterfaceX("DEVICE"));
            Assert.NotSame(trunk.GetInterfaceX("PORT_COMMUNICATOR"), trunk.GetInterfaceX("PORT_COMMUNICATOR"));
            Assert.Null(trunk.GetInterfaceX("NO_SUCH_PART"));
            Assert.False(trunk.TryGetInterface("NO_SUCH_PART", out IBPDevice _));
            Assert.Throws<InvalidOperationException>(() => new BeamPeekHardwareCLT().GetInterfaceX("DEVICE"));
        }

        [Fact]
        public void Hardware_trunk_restores_device_offsets_of_the_right_type_from_a_state()
        {
            var trunk = NewTrunk();
            // XOFFSET is stored as a string and FOCALPLANE as a double. Only values of the
            // expected type are restored, so the focal plane offset stays null, and the absent Y
            // offset does too.
            var deviceState = new PersistentStateDictionary { { "XOFFSET", "1.25" }, { "FOCALPLANE", 69.5 } };

            trunk.SetState(new PersistentStateDictionary { { "DEVICE", deviceState } });

            var device = trunk.GetInterface<IBPDevice>("DEVICE");
            Assert.Equal("1.25", device.XOffset);
            Assert.Null(device.YOffset);
            Assert.Null(device.FocalPlaneOffset);
            // The saved XOFFSET is a string, so a lookup typed as double fails even though the key
            // exists.
            var saved = (IPersistentStateDictionary)trunk.GetState()["DEVICE"];
            Assert.True(saved.TryGetValue("XOFFSET", out string xOffset));
            Assert.Equal("1.25", xOffset);
            Assert.False(saved.TryGetValue("XOFFSET", out double _));
        }
    }
}
