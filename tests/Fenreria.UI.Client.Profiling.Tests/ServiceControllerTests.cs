using System;
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Application;
using EvsaLix.UI.Controllers;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Controllers;
using Xunit;

namespace Fenreria.UI.Client.Profiling.Tests
{
    /// <summary>
    /// The selected camera's licence and power meters through the controllers.
    /// </summary>
    public class ServiceControllerTests
    {
        /// <summary>
        /// The software camera has no licence and counts as licensed; a camera with a licence
        /// that it does not hold is unlicensed, and every key for it is refused with its message
        /// and never reaches the camera.
        /// </summary>
        [Fact]
        public void A_licence_key_is_refused_with_its_message()
        {
            using (var rig = new ControllerRig())
            using (var dataSource = rig.NewDataSourceController())
            using (var licensing = new LicensingController(dataSource, rig.Trunk.ApplicationInfo))
            {
                // Counts LicenseChange notifications; the count must still be 1 after the refused
                // keys, so refusals publish nothing.
                var changes = 0;
                using (licensing.LicenseChange.Subscribe(_ => changes++))
                {
                    // Before any camera is connected, IsLicensed gives null rather than false.
                    Assert.Null(licensing.IsLicensed());
                    rig.Connect(dataSource);
                    Assert.True(licensing.IsLicensed());
                    Assert.Equal(1, changes);

                    var licence = new UnlicensedCamera();
                    var raw = (ICoreLogicTrunk)dataSource.RawDataSourceTrunk;
                    raw.AddInterfaceX(RawDataSourceInterfaces.RawDataSourceLicense.ToString(), licence);
                    try
                    {
                        Assert.False(licensing.IsLicensed());

                        // "ABC" has 3 characters, so the length rule refuses it before the key
                        // itself is checked.
                        var shortKey = licensing.License("ABC");
                        Assert.False(shortKey.Successful);
                        Assert.Equal("The license key must be 8 characters in length.", shortKey.Message);
                        // Both keys have 8 characters, so they pass the length rule and fail as
                        // invalid; ValidateLicenseKey and License must give the same message.
                        foreach (var key in new[] { "ABCDEFGH", "1a2b3c4d" })
                        {
                            Assert.Equal("The license key is invalid.", licensing.ValidateLicenseKey(key));
                            var result = licensing.License(key);
                            Assert.False(result.Successful);
                            Assert.Equal("The license key is invalid.", result.Message);
                        }

                        // Applied stays empty, so neither key reached the camera's
                        // LicenseThisDataSource.
                        Assert.Empty(licence.Applied);
                        Assert.Equal(1, changes);
                        Assert.False(licensing.IsLicensed());
                    }
                    finally
                    {
                        raw.AddInterfaceX(RawDataSourceInterfaces.RawDataSourceLicense.ToString(), null);
                        dataSource.ConnectToDataSource(null);
                    }
                }
            }
        }

        /// <summary>
        /// With the camera connected the controller lists its power meters; a meter selected on
        /// the camera's power meter trunk becomes the current meter with its first channel, and its
        /// wavelength and range are told.
        /// </summary>
        [Fact]
        public void The_cameras_power_meters_are_listed_and_the_current_one_followed()
        {
            using (var rig = new ControllerRig())
            using (var dataSource = rig.NewDataSourceController())
            using (var powerMeters = new PowerMeterController(dataSource))
            {
                // Collect every value that WavelengthChanged and RangeChanged publish; only the
                // last of each is checked.
                var wavelengths = new List<string>();
                var ranges = new List<string>();
                using (powerMeters.WavelengthChanged.Subscribe(wavelengths.Add))
                using (powerMeters.RangeChanged.Subscribe(ranges.Add))
                {
                    rig.Connect(dataSource);
                    // RefreshPowerMeters fills AvailablePowerMeters; the software camera offers
                    // meters with serial numbers "12345" and "67890", and none is current yet.
                    powerMeters.RefreshPowerMeters();

                    Assert.Equal(new[] { "12345", "67890" }, powerMeters.AvailablePowerMeters.Select(m => m.SerialNumber));
                    Assert.Null(powerMeters.CurrentPowerMeter);

                    // The select-connect interface is reached through the power meter trunk nested
                    // on the raw data source trunk; choosing there checks that the controller
                    // follows a choice made on the camera.
                    var selectConnect = ((ICoreLogicTrunk)dataSource.RawDataSourceTrunk).GetInterface<ICoreLogicTrunk>(PowerMeterInterfaces.PowerMeter.ToString())
                        .GetInterface<IPowerMeterSelectConnect>(PowerMeterInterfaces.PowerMeterSelectConnect.ToString());
                    try
                    {
                        selectConnect.SelectPowerMeter(powerMeters.AvailablePowerMeters.Single(m => m.SerialNumber == "67890"));

                        Assert.Equal("67890", powerMeters.CurrentPowerMeter.SerialNumber);
                        Assert.StartsWith("Ch1", powerMeters.CurrentChannel.IDString);
                        Assert.NotNull(powerMeters.PowerMeterTrunk);
                        // The config is read from the controller's PowerMeterTrunk, so the last
                        // wavelength and range that were told must match what the selected meter's
                        // config reports.
                        var config = (IPowerMeterConfig)((ICoreLogicTrunk)powerMeters.PowerMeterTrunk).GetInterfaceX(PowerMeterInterfaces.Config.ToString());
                        Assert.Equal(config.WaveLength, wavelengths.Last());
                        Assert.Equal(config.Range, ranges.Last());
                    }
                    finally
                    {
                        // Disconnect runs in finally, so no meter stays selected even when an
                        // assertion fails.
                        selectConnect.Disconnect();
                    }

                    // Disconnecting the camera must clear both the current meter and the list of
                    // meters.
                    dataSource.ConnectToDataSource(null);
                    Assert.Null(powerMeters.CurrentPowerMeter);
                    Assert.Empty(powerMeters.AvailablePowerMeters);
                }
            }
        }

        /// <summary>
        /// After one meter and then another is chosen, a wavelength change of the current meter is
        /// told once.
        /// </summary>
        [Fact]
        public void A_meter_chosen_again_tells_each_wavelength_change_once()
        {
            using (var rig = new ControllerRig())
            using (var dataSource = rig.NewDataSourceController())
            using (var powerMeters = new PowerMeterController(dataSource))
            {
                var wavelengths = new List<string>();
                using (powerMeters.WavelengthChanged.Subscribe(wavelengths.Add))
                {
                    rig.Connect(dataSource);
                    powerMeters.RefreshPowerMeters();
                    var selectConnect = ((ICoreLogicTrunk)dataSource.RawDataSourceTrunk).GetInterface<ICoreLogicTrunk>(PowerMeterInterfaces.PowerMeter.ToString())
                        .GetInterface<IPowerMeterSelectConnect>(PowerMeterInterfaces.PowerMeterSelectConnect.ToString());
                    try
                    {
                        // Choosing "67890" and then "12345" switches meters once, so the config
                        // read next belongs to "12345".
                        selectConnect.SelectPowerMeter(powerMeters.AvailablePowerMeters.Single(m => m.SerialNumber == "67890"));
                        selectConnect.SelectPowerMeter(powerMeters.AvailablePowerMeters.Single(m => m.SerialNumber == "12345"));
                        var config = (IPowerMeterConfig)((ICoreLogicTrunk)powerMeters.PowerMeterTrunk).GetInterfaceX(PowerMeterInterfaces.Config.ToString());
                        // Clearing after the switches leaves only what the wavelength write
                        // publishes; a single "532" entry means the change is told once, not once
                        // for each earlier choice.
                        wavelengths.Clear();

                        config.WaveLength = "532";

                        Assert.Equal(new[] { "532" }, wavelengths);
                    }
                    finally
                    {
                        selectConnect.Disconnect();
                    }
                }
            }
        }

        /// <summary>
        /// A camera licensed per application that holds no licence; it keeps the keys it is asked
        /// to store (none should reach it).
        /// </summary>
        private sealed class UnlicensedCamera : IRawDataSourceLicense, IRawDataSourceLicenseKey
        {
            /// <summary>
            /// Records every expiration or key passed to either LicenseThisDataSource overload, so
            /// the test can show that neither was called.
            /// </summary>
            public List<object> Applied { get; } = new List<object>();

            /// <summary>
            /// Reports no licence for every application type.
            /// </summary>
            public bool IsLicensed(ApplicationTypes application) => false;

            /// <summary>
            /// Both overloads return false with "stored", so a key that got through would still
            /// fail, but Applied would show it.
            /// </summary>
            public bool LicenseThisDataSource(DateTime expiration, out string message)
            {
                Applied.Add(expiration);
                message = "stored";
                return false;
            }

            public bool LicenseThisDataSource(string licenseKey, out string message)
            {
                Applied.Add(licenseKey);
                message = "stored";
                return false;
            }
        }
    }
}
