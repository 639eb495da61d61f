/*
 * Holds the caustic simulator's beam and noise parameters and pushes each change to the simulator
 * interface and its noise controller while a beam-maker data source is selected. The constructor
 * registers routers for data-source and run-sequence events. A completed source change connects:
 * it fetches the simulator from the trunk, wraps the source's noise interface and replays saved or
 * default settings. A pending change disconnects: it snapshots the properties into BeamSettings,
 * unregisters the simulator and disposes it. All setters share UpdateProperty overloads that skip
 * equal values unless _forceUpdate is set, and they forward only while _controller is non-null.
 */
using BeamPeek.Interfaces.ResultEngine;
using EvsaLix.UI;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using ReactiveUI;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.CausticSimulator;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.Events;
using System.Runtime.CompilerServices;
using BeamPeek.UI.Controllers;
using BeamPeekCommon;
using BeamPeekCommon.Routers;

namespace BeamPeek.UI.ViewModels
{
    /// <summary>
    /// View model whose property values outlive connections: backing fields keep their values while
    /// disconnected and are replayed into a new simulator on the next connect.
    /// </summary>
    public class CausticSimulatorViewModel : ViewModelBase, IVisibleAware
    {
        /// <summary>
        /// Null whenever no beam-maker source is connected; every setter checks it before writing
        /// to the simulator.
        /// </summary>
        private ICausticSimulator _controller = null;
        /// <summary>
        /// Assigned and cleared together with _controller, because the noise setters check
        /// _controller rather than this field before using it.
        /// </summary>
        private INoiseController _noiseController;
        private IBeamPeekRunManager _runManager;
        private BeamPeekRunManagerRouter _runManagerRouter;
        private bool _visible;
        private double _ellipticity = 1;

        private double _divergence;
        private double _intensity;
        private double _power;
        private double _rotation;
        private double _waistLocation;
        private double _waistWidth;
        private double _zLocation;
        private int _xLocation;
        private int _yLocation;
        private double _astigmatism;
        private double _dxdz;
        private double _dydz;
        private double _decibels;
        private double _offsetDc;

        /// <summary>
        /// Always holds one of the NoiseDistributions instances after a restore, so a bound
        /// selector finds it in its list.
        /// </summary>
        private OptionDescriptor<NoiseDistribution> _selectedNoiseDistribution;
        private OptionDescriptor<NoiseDistribution> ND_None = new OptionDescriptor<NoiseDistribution>(NoiseDistribution.None, "None");
        private OptionDescriptor<NoiseDistribution> ND_Gaussian = new OptionDescriptor<NoiseDistribution>(NoiseDistribution.Gaussian, "Gaussian");


        private readonly ICoreLogicTrunk _bpTrunk;
        private readonly ISourceSelectConnect _sourceSelectConnect;
        private readonly DataSourceChangeRouter _sourceSelectRouter;

        // property-changing backing actions will not happen if current value is the same as new value
        // this causes the beamsource to not refresh until another value is chosen
        private bool _forceUpdate = false;

        // model/static refresh every time the simulator is closed and re-opened
        private BeamSettings _defaultSettings = new BeamSettings();
        /// <summary>
        /// Stays null until the first Disconnect, so the first Connect restores _defaultSettings
        /// instead.
        /// </summary>
        private BeamSettings _lastSettings = null;


        /// <summary>
        /// NoiseDistributions is built before the final source refresh because a connect during
        /// construction runs ToModel, which searches that list; refreshing earlier would iterate a
        /// null list.
        /// </summary>
        public CausticSimulatorViewModel(ICoreLogicTrunk bpTrunk, IBeamPeekRunManager runManager)
        {
            _bpTrunk = bpTrunk;

            var div = _bpTrunk.GetInterface<ISupportInterfaceX>(nameof(BeamPeekInterfaces.DATASOURCE_TRUNK));
            _sourceSelectConnect = div.GetInterface<ISourceSelectConnect>(nameof(DataSourceInterfaces.SOURCE_SELECT_CONNECT));

            _sourceSelectRouter = new DataSourceChangeRouter();
            _sourceSelectRouter.DSChanged += WhenDataSourceChanges;
            _sourceSelectRouter.DSChanging += DataSourceChanging;
            _sourceSelectConnect.AddCallback(_sourceSelectRouter);

            // A null run manager throws here, after the source router has already been added as a
            // callback.
            _runManager = runManager ?? throw new InvalidOperationException("CausticSimulatorViewModel failed to get IBeamPeekRunManager");
            _runManagerRouter = new BeamPeekRunManagerRouter();
            _runManagerRouter.RunSequenceStateChange += _runManagerRouter_RunSequenceStateChange;

            _runManager.AddCallback(_runManagerRouter);
            _runManager.EventRefresh(_runManagerRouter);

            NoiseDistributions = new List<OptionDescriptor<NoiseDistribution>>() { ND_None, ND_Gaussian };

            // EventRefresh replays the current source state, so a simulator already selected
            // connects during construction.
            _sourceSelectConnect.EventRefresh(_sourceSelectRouter);
        }

        /// <summary>
        /// Copies an accepted Z location into ZLocation through its setter; for example, an
        /// accepted 55 with a current 40 updates the field and sets the simulator's ZLoc to 55,
        /// while an accepted 40 changes nothing because values are compared.
        /// </summary>
        private void _runManagerRouter_RunSequenceStateChange(object sender)
        {
            if (_runManager.AcceptedZLocation != null)
            {
                ZLocation = _runManager.AcceptedZLocation.Value;
            }
        }

        /// <summary>
        /// Connects only when the sender is a source-select connector whose raw trunk exists and
        /// whose source is a beam maker; other sources leave the model disconnected.
        /// </summary>
        private void WhenDataSourceChanges(object sender)
        {
            var ssc = sender as ISourceSelectConnect;
            if (ssc == null) return;

            var trunk = ssc.RawDataSourceTrunk;

            if (trunk == null || ssc.DataSourceInfo.IsBeamMaker() == false)
            {
                // BeamMaker is no longer being used
                return;
            }

            Connect();
        }

        /// <summary>
        /// Runs before the source switches, so the settings are captured while the simulator is
        /// still attached.
        /// </summary>
        private void DataSourceChanging(object sender)
        {
            Disconnect();
        }

        private void Connect()
        {
            _controller = _bpTrunk.GetInterfaceX(BeamPeekInterfaces.CAUSTIC_SIMULATOR.ToString()) as ICausticSimulator;
            _controller.UseBeamAlignment = true;
            // Must be set before the settings are restored, because once _controller is non-null
            // the noise setters dereference _noiseController.
            _noiseController = GetNoiseController();

            // Settings are restored on the calling thread, so property notifications raised by
            // ToModel come from that thread; IsVisible below turns true after the values are
            // restored.
            {
                // the BeamMaker will be loaded with the property values from the last time it was open
                // or default values on first time

                if (_lastSettings != null)
                {
                    // ToModel forces every setter, so all saved values reach the new simulator
                    // even when they equal the current backing fields.
                    _lastSettings.ToModel(this);
                }
                else
                {
                    _defaultSettings.ToModel(this);
                }
                // Runs after the restore, so any Z location the run handler applies from
                // AcceptedZLocation is not overwritten by the restored ZLocation.
                _runManager.EventRefresh(_runManagerRouter);
            }

            // Set last, so VisibleChange subscribers see true only once the parameters are in
            // place.
            IsVisible = true;
        }

        /// <summary>
        /// Does nothing while unconnected, so switching between two non-beam-maker sources keeps
        /// the earlier snapshot in _lastSettings.
        /// </summary>
        private void Disconnect()
        {
            if (_controller == null) return;

            // assemble the settings in a safe place before removing
            _lastSettings = BeamSettings.FromModel(this);
            IsVisible = false;
            // Registers null under the simulator key, so nothing else obtains the simulator
            // interface while another source is active; the simulator removed leaves the data
            // source's callbacks.
            _bpTrunk.AddInterfaceX(BeamPeekInterfaces.CAUSTIC_SIMULATOR.ToString(), null);
            (_controller as IDisposable)?.Dispose();
            // After this, setters such as the run-sequence Z update change only the backing
            // fields, and those values are saved in the next snapshot.
            _controller = null;
            _noiseController = null;
        }



        /// <summary>
        /// Reads the BM_NOISE interface from the current raw data source trunk; Connect calls this
        /// only after WhenDataSourceChanges has found that trunk non-null.
        /// </summary>
        private INoiseController GetNoiseController()
        {
            var trunk = _sourceSelectConnect.RawDataSourceTrunk;
            var noise = trunk.GetInterface<INoise>(BeamMakerInterfaces.BM_NOISE.ToString());
            return new NoiseController(noise);
        }

        #region Update Property pattern

        public bool IsVisible
        {
            get => _visible;
            set => UpdateProperty(ref _visible, value);
        }

        /// <summary>
        /// WhenAnyValue emits the current IsVisible on subscription and then each later change.
        /// </summary>
        public IObservable<bool> VisibleChange => this.WhenAnyValue(x => x.IsVisible);

        #endregion
        /// <summary>
        /// The non-short-circuit | means the value is written when it differs or when a restore
        /// forces it. The base overload then stores the value and notifies under the caller's
        /// property name, and the remote action runs only while connected.
        /// </summary>
        private void UpdateProperty(ref double backingProperty, double value, Action<double> assignRemoteProperty, [CallerMemberName] string propertyName = null)
        {
            if (backingProperty != value | _forceUpdate)
            {
                UpdateProperty(ref backingProperty, value, propertyName);
                if (_controller != null)
                {
                    assignRemoteProperty(value);
                }
            }
        }
        /// <summary>
        /// Same rule for the integer centroid properties.
        /// </summary>
        private void UpdateProperty(ref int backingProperty, int value, Action<int> assignRemoteProperty, [CallerMemberName] string propertyName = null)
        {
            if (backingProperty != value | _forceUpdate)
            {
                UpdateProperty(ref backingProperty, value, propertyName);
                if (_controller != null)
                {
                    assignRemoteProperty(value);
                }
            }
        }
        /// <summary>
        /// Same rule for the noise option; the comparison uses the != operator on OptionDescriptor
        /// values.
        /// </summary>
        private void UpdateProperty(ref OptionDescriptor<NoiseDistribution> backingProperty, OptionDescriptor<NoiseDistribution> value, Action<OptionDescriptor<NoiseDistribution>> assignRemoteProperty, [CallerMemberName] string propertyName = null)
        {
            if (backingProperty != value | _forceUpdate)
            {
                UpdateProperty(ref backingProperty, value, propertyName);
                if (_controller != null)
                {
                    assignRemoteProperty(value);
                }
            }
        }


        #region Public Properties
        public double Divergence
        {
            get => _divergence;
            set => UpdateProperty(ref _divergence, value, v => _controller.Theta = v);
        }
        public double WaistLocation
        {
            get => _waistLocation;
            set => UpdateProperty(ref _waistLocation, value, v => _controller.Z0 = v);
        }
        public double WaistWidth
        {
            get => _waistWidth;
            set => UpdateProperty(ref _waistWidth, value, v => _controller.W0 = v);
        }
        public double ZLocation
        {
            get => _zLocation;
            set => UpdateProperty(ref _zLocation, value, v => _controller.ZLoc = v);
        }
        public int XLocation
        {
            get => _xLocation;
            set => UpdateProperty(ref _xLocation, value, v => _controller.CentroidX = v);
        }
        public int YLocation
        {
            get => _yLocation;
            set => UpdateProperty(ref _yLocation, value, v => _controller.CentroidY = v);
        }
        public double Intensity
        {
            get => _intensity;
            // The view holds a percentage and the simulator takes a fraction: 85 becomes 0.85.
            set => UpdateProperty(ref _intensity, value, v => _controller.Intensity = (v / 100.0));
        }
        public double BeamPower
        {
            get => _power;
            set => UpdateProperty(ref _power, value, v => _controller.BeamPower = v);
        }
        public double Rotation
        {
            get => _rotation;
            // Rotation is forwarded as the alignment's beam angle, not as a property of the
            // simulator itself.
            set => UpdateProperty(ref _rotation, value, v => _controller.Alignment.BeamAngle = v);
        }
        public double Ellipticity
        {
            get => _ellipticity;
            set => UpdateProperty(ref _ellipticity, value, v => _controller.Ellipticity = v);
        }
        public double Astigmatism
        {
            get => _astigmatism;
            set => UpdateProperty(ref _astigmatism, value, v => _controller.Astigmatism = v);
        }

        /// <summary>
        /// Linear search that maps a stored enum back to the matching list instance; returns null
        /// when no option carries that enum.
        /// </summary>
        private OptionDescriptor<NoiseDistribution> GetNoiseOptoionFromEnum(NoiseDistribution nd)
        {
            foreach (var ndo in NoiseDistributions)
            {
                if (ndo.Option.Equals(nd)) return ndo;
            }
            return null;
        }
        public IReadOnlyList<OptionDescriptor<NoiseDistribution>> NoiseDistributions { get; private set; }
        public OptionDescriptor<NoiseDistribution> SelectedNoiseDistribution
        {
            get => _selectedNoiseDistribution;
            // Forwards only the enum inside the descriptor to the noise controller.
            set => UpdateProperty(ref _selectedNoiseDistribution, value, v => _noiseController.NoiseDistribution = v.Option);
        }

        public double OffsetDC
        {
            get => _offsetDc;
            set => UpdateProperty(ref _offsetDc, value, v => _noiseController.OffsetDC = v);
        }
        public double Decibels
        {
            get => _decibels;
            set => UpdateProperty(ref _decibels, value, v => _noiseController.Decibels = v);
        }
        public double DxDz
        {
            get => _dxdz;
            set => UpdateProperty(ref _dxdz, value, v => _controller.Alignment.DxDz = v);
        }

        public double DyDz
        {
            get => _dydz;
            set => UpdateProperty(ref _dydz, value, v => _controller.Alignment.DyDz = v);
        }

        #endregion

        // BeamSettings is a persistence model that we can use to store the property values in a safe place when temporarily disconnecting
        private class BeamSettings
        {
            /// <summary>
            /// Copies every public parameter; the noise choice is stored as its enum so the
            /// snapshot holds no reference to a list instance.
            /// </summary>
            public static BeamSettings FromModel(CausticSimulatorViewModel m)
            {
                return new BeamSettings()
                {
                    Divergence = m.Divergence,
                    WaistWidth = m.WaistWidth,
                    WaistLocation = m.WaistLocation,
                    ZLocation = m.ZLocation,
                    Intensity = m.Intensity,
                    Power = m.BeamPower,
                    Rotation = m.Rotation,
                    Ellipticity = m.Ellipticity,
                    XLocation = m.XLocation,
                    YLocation = m.YLocation,
                    Astigmatism = m.Astigmatism,
                    DxDz = m.DxDz,
                    DyDz = m.DyDz,
                    OffsetDC=m.OffsetDC,
                    Decibels = m.Decibels,
                    SelectedNoiseDistribution = m.SelectedNoiseDistribution.Option
            };
            }
            /// <summary>
            /// Applies each stored value through the public setters with _forceUpdate raised, so
            /// each one notifies and, when connected, reaches the simulator; the flag is cleared
            /// afterwards so normal equality checks resume.
            /// </summary>
            public void ToModel(CausticSimulatorViewModel m)
            {
                // temporary suspend conditional statements in the properties backing refresh
                // to force the UI to refresh with the model

                m._forceUpdate = true;
                m.WaistLocation = WaistLocation;
                m.Divergence = Divergence;
                m.WaistWidth = WaistWidth;
                m.ZLocation = ZLocation;
                m.DxDz = DxDz;
                m.DyDz = DyDz;
                m.Rotation = Rotation;
                m.Intensity = Intensity;
                m.BeamPower = Power;
                m.Ellipticity = Ellipticity;
                m.Astigmatism= Astigmatism;
                m.XLocation = XLocation;
                m.YLocation = YLocation;
                m.OffsetDC = OffsetDC;
                m.Decibels = Decibels;
                // Converts the saved enum back into the matching entry of NoiseDistributions.
                m.SelectedNoiseDistribution = m.GetNoiseOptoionFromEnum(SelectedNoiseDistribution);
                m._forceUpdate = false;
            }

            /// <summary>
            /// These initializers are the first-connect defaults; for example Intensity 85 reaches
            /// the simulator as 0.85 and the centroid starts at 160, 160.
            /// </summary>
            public double Divergence = 10;
            public double WaistWidth = 70;
            public double WaistLocation = 1;
            public double ZLocation = 40;
            public double Intensity = 85;
            public double Power = 10;
            public double Ellipticity = 1;
            public double Rotation;
            public int XLocation = 160;
            public int YLocation = 160;
            public double Astigmatism;
            public double DxDz;
            public double DyDz;
            public double OffsetDC;
            public double Decibels = 40;
            /// <summary>
            /// Gaussian noise is selected by default on the first connect.
            /// </summary>
            public NoiseDistribution SelectedNoiseDistribution = NoiseDistribution.Gaussian;
        }
    }
}
