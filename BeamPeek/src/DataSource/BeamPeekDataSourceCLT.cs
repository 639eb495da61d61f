using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.DataSource;
using EvsaLix.Configuration;
using Fenreria.DataSource;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Linq;

namespace BeamPeek.DataSource
{
    /// <summary>
    /// Logic Trunk for the BeamPeek DataSource
    /// </summary>
    /// <seealso cref="Fenreria.DataSource.DataSourceCoreLogicTrunk" />
    /// <seealso cref="System.IDisposable" />
    public class BeamPeekDataSourceCLT : DataSourceCoreLogicTrunk, IDisposable
    {
        private ICapture _capture;
        private bool _disposed = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="BeamPeekDataSourceCLT"/> class.
        /// </summary>
        /// <param name="mainTrunk">The main trunk.</param>
        public BeamPeekDataSourceCLT(ISupportGetInterfaceX mainTrunk) : base(mainTrunk)
        {
            // Looked up once at construction; the result may be null.
            _capture = GetInterfaceX("CAPTURE") as ICapture;
        }

        /// <summary>
        /// Gets the interface x.
        /// </summary>
        /// <param name="interfaceX">The interface x.</param>
        /// <returns></returns>
        public override object GetInterfaceX(string interfaceX)
        {
            // CONNECTOR and EG_CALCULATOR are created on first request and cached, so every caller
            // gets the same instance.
            if (!_interfaceDict.ContainsKey(interfaceX))
            {
                if(interfaceX == "CONNECTOR")
                    AddInterfaceX(interfaceX, new BeamPeekConnector(this));
                if(interfaceX == "EG_CALCULATOR")
                    AddInterfaceX(interfaceX, new BPExposureCalculator(this));
            }
            return base.GetInterfaceX(interfaceX);
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <returns></returns>
        public override IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary returnable = base.GetState();
            IBeamPeekConnector bPConnector = GetInterfaceX("CONNECTOR") as IBeamPeekConnector;
            // Connector state is added only while a device is linked.
            if(bPConnector.ConnectedDevice != null)
            {
                returnable.Add(BeamPeekDS_States.BP_CONNECTOR.ToString(), bPConnector.GetState());
            }

            return returnable;
        }

        /// <summary>
        /// Sets the state.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        public override void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null)
                return;

            // A null state leaves the current settings as they are instead of passing null to the
            // base class.
            base.SetState(nodes);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        ///   <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Runs only once; the flag is set before the cached interfaces are disposed, so a
            // second call does nothing.
            if (!disposing || _disposed)
                return;

            _disposed = true;

            // Disposes every cached interface that implements IDisposable, including any connector
            // created on request.
            foreach(IDisposable disposable in _interfaceDict.Values.OfType<IDisposable>())
            {
                disposable.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
