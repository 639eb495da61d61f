using System;
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.Common;
using BeamPeek.Interfaces.Hardware;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using BeamPeekHardware.Tests;

namespace BeamPeek.Tests
{
    /// <summary>
    /// The application trunk as the program's composition creates it, and the services it hands
    /// out by key. Disposing disconnects the instrument and releases the data-source trunk, so no
    /// frames, timers or meter streams outlive a test.
    /// </summary>
    internal sealed class BeamPeekRig : IDisposable
    {
        public BeamPeekRig()
        {
            TestRegistry.EnsurePrepared();
            Trunk = new BeamPeekCoreLogicTrunk();
        }

        public BeamPeekCoreLogicTrunk Trunk { get; }

        public ISupportGetInterfaceX DataSource => Trunk.GetInterface<ISupportGetInterfaceX>("DATASOURCE_TRUNK");

        public ISupportGetInterfaceX Hardware => Trunk.GetInterface<ISupportGetInterfaceX>("HARDWARE_TRUNK");

        public ISupportGetInterfaceX ResultEngine => Trunk.GetInterface<ISupportGetInterfaceX>("RESULT_ENGINE");

        public IConnectionInitializer Initializer => Trunk.GetInterface<IConnectionInitializer>("CONNECTION_INITIALIZER");

        public IBeamPeekConnector Connector => DataSource.GetInterface<IBeamPeekConnector>("CONNECTOR");

        public IBPDevice Device => Hardware.GetInterface<IBPDevice>("DEVICE");

        public IErrorLog ErrorLog => Trunk.GetInterface<IErrorLog>("ERROR_LOG");

        public ISourceSelectConnect SourceSelect => DataSource.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT");

        public IManageProgrammableSettings Settings => ResultEngine.GetInterface<IManageProgrammableSettings>("RESULT_SETTINGS");

        /// <summary>
        /// The power meter the camera's trunk hands out, as the connector reaches it.
        /// </summary>
        public IPowerMeterSelectConnect PowerMeter =>
            SourceSelect.RawDataSourceTrunk?.GetInterface<ISupportGetInterfaceX>("POWERMETER_TRUNK")
                .GetInterface<IPowerMeterSelectConnect>(PowerMeterInterfaces.POWERMETERSELECTCONNECT.ToString());

        /// <summary>
        /// The selected meter's configuration, reached through its driver's file name.
        /// </summary>
        public IPowerMeterConfig PowerMeterConfig =>
            SourceSelect.RawDataSourceTrunk.GetInterface<ISupportGetInterfaceX>("POWERMETER_TRUNK")
                .GetInterface<ISupportGetInterfaceX>(PowerMeter.SelectedPowerMeterInfo.FileName)
                .GetInterface<IPowerMeterConfig>(PowerMeterInterfaces.POWERMETERCONFIG.ToString());

        /// <summary>
        /// The trunk after the composition's start-up connection.
        /// </summary>
        public static BeamPeekRig Connected()
        {
            var rig = new BeamPeekRig();
            if (rig.Initializer.Initialize() != InitStatus.Connected)
            {
                rig.Dispose();
                throw new InvalidOperationException("the instrument simulator did not connect");
            }

            return rig;
        }

        public void Dispose()
        {
            Connector.Disconnect();
            ((IDisposable)DataSource).Dispose();
        }
    }
}
