/*
 * Simulates a beam's spot as it moves along an axis by driving beam-maker interfaces fetched from
 * the selected raw data source. The constructor subscribes to data-source changes, and the handler
 * grabs the beam-maker, noise and location interfaces, sets up a 320x320 16-bit frame and applies
 * default settings. Setters for position, waist, divergence, astigmatism and ellipticity all lead
 * into SetWidths. SetWidths picks a width model, applies the twist and alignment offsets, and
 * pushes the results to the beam maker. Changes go out to registered ICausticSimulatorChange
 * listeners. _beamMaker, _noise and _beamLocation stay null until a beam-maker source is selected,
 * and many members dereference them.
 */
using System;
using System.Linq;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.CausticSimulator;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.CausticSimulator
{
    [Serializable]
    public sealed class CausticSimulator: SingletonRefObject, ICausticSimulator, ISupportServerChange, IDisposable
    {
        private IBeamMaker _beamMaker;
        private IBMBeamLocation _beamLocation;
        private readonly ISourceSelectConnect _sourceSelectConnect;

        /// <summary>
        /// The router is registered before EventRefresh, so any change event raised by the refresh
        /// already reaches WhenDataSourceChanges.
        /// </summary>
        public CausticSimulator(ISourceSelectConnect sourceSelectConnect)
        {
            _sourceSelectConnect = sourceSelectConnect ?? throw new ArgumentNullException(nameof(sourceSelectConnect));

            _sourceSelectRouter = new DataSourceChangeRouter();
            _sourceSelectRouter.DSChanged += WhenDataSourceChanges;

            sourceSelectConnect.AddCallback(_sourceSelectRouter);
            sourceSelectConnect.EventRefresh(_sourceSelectRouter);
        }

        /// <summary>
        /// Runs on each data-source change. A missing trunk or a source that isn't a beam maker
        /// clears the three interface fields. Otherwise it fetches the interfaces, registers the
        /// frame format and resets the beam to defaults.
        /// </summary>
        private void WhenDataSourceChanges(object sender)
        {
            if (!(sender is ISourceSelectConnect sc))
                return;

            var core = sc.RawDataSourceTrunk;
            if (core == null || !sc.DataSourceInfo.IsBeamMaker())
            {
                _beamMaker = null;
                _noise = null;
                _beamLocation = null;
                return;
            }

            _beamMaker = core.GetInterface<IBeamMaker>("BEAMMAKER");
            var hermite = core.GetInterface<IHermite>("HERMITE");
            _noise = core.GetInterface<INoise>(BeamMakerInterfaces.BM_NOISE.ToString());
            var location = core.GetInterface<IBMBeamLocation>("BEAMLOCATION");
            var rds = core.GetInterface<IRawDataSource>("RAW_DATA_SOURCE");

            // This throws after _beamMaker and _noise have already been replaced, so a source
            // without a location interface leaves those two fields set.
            _beamLocation = location ?? throw new ArgumentNullException(nameof(location));

            // The frame size comes from the Width and Height constants, with 3.45 µm square
            // pixels.
            IRawFrame rf = new RawFrame(Width, Height, DataEncoding.Intel_16, 1, 1, BinType.Unsigned);
            rf.PixelScaleXum = 3.45;
            rf.PixelScaleYum = 3.45;

            rds.AddCustomFrameFormat(rf);
            // The name must match the custom format just added; with Width and Height at 320 it
            // reads "320X320:1s:16bpp".
            rds.SetFrameFormatByName($"{Width}X{Height}:1s:16bpp");

            _beamMaker.BeamType = GeneratorType.Faint;

            // Zero Hermite terms in both directions, together with Gaussian noise and a 0.85
            // intensity scale, make up the starting beam.
            hermite.MTerms = 0;
            hermite.NTerms = 0;

            _noise.NoiseType = NoiseDistribution.Gaussian;
            _beamMaker.BeamIntensityScale = 0.85;

            // Location values are fractions of the frame, as CentroidX and CentroidY compute them
            // by dividing by Width and Height, so 0.5 centres the beam.
            _beamLocation.XLoc = 0.5;
            _beamLocation.YLoc = 0.5;

            // Each existing listener gets the full EventRefresh set of notifications, so it picks
            // up the new source's state.
            _callbacks.GetCallbacks().ForEach(cb => EventRefresh(cb));
        }

        public double Intensity
        {
            get => _beamMaker.BeamIntensityScale;
            set
            {
                _beamMaker.BeamIntensityScale = value;
                _callbacks.CallAll(cb => cb.IntensityChanged(this));
            }
        }

        public double BeamPower
        {
            get => _beamMaker.BeamPower;
            set
            {
                _beamMaker.BeamPower = value;
                _callbacks.CallAll(cb => cb.BeamPowerChanged(this));
            }
        }

        /// <summary>
        /// Twist per Z interval, in degrees. It is clamped to [-90, 90] and -90 becomes 90. Setting
        /// it clears the twist reference and interval, so the next two ZLoc changes measure them
        /// again. No listener is notified.
        /// </summary>
        private double _rotation = 0.0; // Spiral IR value: In degrees
        public double Rotation
        {
            get => _rotation;
            set
            {
                _rotation = Math.Min(90.0, value);
                _rotation = Math.Max(-90.0, _rotation);
                _twistZreference = _twistZinterval = -1;
                if (_rotation == -90) _rotation = 90; // Don't want to switch directions
            }
        }

        /// <summary>
        /// C# % keeps the sign of the dividend, so the result falls in (-90, 90]. For example 200
        /// becomes 20, -100 becomes 80, and 135 becomes -45.
        /// </summary>
        private static double WrapAngle(double value)
        {
            value = value % 180;
            if (value <= -90)
                value += 180;
            else if (value > 90)
                value -= 180;
            return value;
        }

        /// <summary>
        /// Clamped to [0.1, 1]. It only scales the Y width in the waist-model branch of SetWidths
        /// and has no effect while a valid Geometry is set.
        /// </summary>
        private double _ellipticity = 1.0;
        public double Ellipticity
        {
            get => _ellipticity;
            set
            {
                _ellipticity = Math.Min(1.0, value);
                _ellipticity = Math.Max(0.1, _ellipticity);
                SetWidths();
            }
        }

        /// <summary>
        /// The value is clamped to 0..Width pixels and stored, and the getter truncates it. With
        /// alignment, the beam drifts by DxDz per unit of ZLoc away from Z0. For example x0=160,
        /// DxDz=2 and ZLoc-Z0=5 give XLoc=(160+10)/320=0.53125.
        /// </summary>
        public int CentroidX
        {
            get => (int)_x0;
            set
            {
                value = Math.Max(value, 0);
                value = Math.Min(value, Width);
                _x0 = value;

                double correction = _beamAlignment == null ? 0 : (_currZLoc - _z0) * _beamAlignment.DxDz;
                _beamLocation.XLoc = (_x0 + correction) / Width;
                _callbacks.CallAll(cb => cb.XLocChanged(this));
            }
        }

        public int CentroidY
        {
            get => (int)_y0;
            set
            {
                value = Math.Max(value, 0);
                value = Math.Min(value, Height);
                _y0 = value;

                double correction = _beamAlignment == null ? 0 : (_currZLoc - _z0) * _beamAlignment.DyDz;
                _beamLocation.YLoc = (_y0 + correction) / Height;
                _callbacks.CallAll(cb => cb.YLocChanged(this));
            }
        }

        /// <summary>
        /// All three parameters start at -1, so the waist model stays off until Z0, W0 and Theta
        /// are all set to positive values.
        /// </summary>
        private bool IsValid => _z0 > 0 && _w0 > 0 && _theta > 0;

        private double _currZLoc = 0; // Location along the axis
        /// <summary>
        /// Setting the current value returns at once, with no recalculation and no event.
        /// </summary>
        public double ZLoc
        {
            get => _currZLoc;
            set
            {
                if (_currZLoc == value)
                    return;
                _currZLoc = value;

                // The first change after a reset records the reference Z, and the second records
                // the interval. For example, a reference of 10 and a second position of 12 give an
                // interval of 2. A second position below the reference gives a negative interval,
                // so the next change records it again.
                if (_twistZreference < 0)
                    _twistZreference = _currZLoc;
                else if (_twistZinterval < 0)
                    _twistZinterval = _currZLoc - _twistZreference;


                SetWidths();
                _callbacks.CallAll(cb => cb.ZLocChanged(this));
            }
        }

        /// <summary>
        /// Widths come from the Geometry override when it is valid, and from the waist model
        /// otherwise. With neither, both widths become zero and the method returns before the twist
        /// and alignment steps. Z values are multiplied by 1000 and Theta divided by 1000 to reach
        /// microns and radians.
        /// </summary>
        private void SetWidths()
        {
            if (_beamGeometry is object && _beamGeometry.IsValid)
            {
                _beamGeometry.Z = _currZLoc;
                _beamMaker.BeamWidthX = _beamGeometry.BeamWidthX;
                _beamMaker.BeamWidthY = _beamGeometry.BeamWidthY;
            }
            else if (IsValid)
            {
                double z0um = _z0 * 1000.0;             // Convert z0 to microns
                double zUm = _currZLoc * 1000.0;        // Convert zLoc to microns
                double thetaRad = Theta / 1000.0;       // convert theta from mrad to radians

                double deltaZum = zUm - z0um; ;             // difference in focus location in microns

                // Astigmatism splits the focus: X reaches its waist at Z0 - a/2 and Y at Z0 + a/2.
                // With a=4, X is narrowest 2 units before Z0.
                double zxUm = (_currZLoc - _z0 + _astigmatism / 2.0) * 1000.0;      // difference in focus in x in Microns
                double zyUm = (_currZLoc - _z0 - _astigmatism / 2.0) * 1000.0;      // difference in focus in y in Microns

                // Gives w = sqrt(w0² + (θ·Δz)²). For example W0=100 µm, θ=2 mrad and Δz=50 give
                // 0.002·50000=100 µm, so w is about 141.4 µm.
                double climitXum = Math.Sqrt(W0 * W0 + thetaRad * thetaRad * zxUm * zxUm);   // Beam width in X in Microns
                double climitYum = Math.Sqrt(W0 * W0 + thetaRad * thetaRad * zyUm * zyUm) * _ellipticity;  // Beam width in Y in Microns

                _beamMaker.BeamWidthX = climitXum;
                _beamMaker.BeamWidthY = climitYum;
            }
            else
            {
                _beamMaker.BeamWidthX = 0;
                _beamMaker.BeamWidthY = 0;
                return;
            }

            // Revolutions count twist intervals from the reference. With Rotation 30 and 4
            // intervals the angle is 120 degrees, which wraps to -60. While the interval is
            // unknown the twist is 0.
            double revolutions = _twistZinterval > 0 ? (_currZLoc - _twistZreference) / _twistZinterval : 0;
            double twist = WrapAngle(revolutions * _rotation);
            _beamMaker.BeamAngle = twist * DEGREE_TO_RADIAN_FACTOR; // BeamMaker takes radians

            // With alignment on, the centroid moves linearly with distance from the waist, and the
            // alignment's angle replaces the twist angle set just above. X and Y listeners are
            // notified because the location changed.
            if (_beamAlignment is object)
            {
                double dz = _currZLoc - _z0;
                _beamLocation.XLoc = (_x0 + dz * _beamAlignment.DxDz) / Width;
                _beamLocation.YLoc = (_y0 + dz * _beamAlignment.DyDz) / Height;

                _beamMaker.BeamAngle = WrapAngle(_beamAlignment.BeamAngle * DEGREE_TO_RADIAN_FACTOR);    // Beam Maker takes radians

                _callbacks.CallAll(cb => cb.XLocChanged(this));
                _callbacks.CallAll(cb => cb.YLocChanged(this));
            }
        }

        private double _z0 = -1; // Waist Location
        public double Z0
        {
            get => _z0;
            set
            {
                if (_z0 == value)
                    return;
                _z0 = value;

                SetWidths();
                _callbacks.CallAll(cb => cb.WaisLocationChanged(this));
            }
        }

        /// <summary>
        /// The Theta setter called through SetDivergence recalculates and raises DivergenceChanged
        /// itself. So when Lambda and M2 are set, one W0 change raises DivergenceChanged before
        /// WaistSizeChanged.
        /// </summary>
        private double _w0 = -1; // Waist Size
        public double W0
        {
            get => _w0;
            set
            {
                if (_w0 == value)
                    return;
                _w0 = value;

                SetDivergence();   // Have to recalculate theta before calling SetWidths
                SetWidths();
                _callbacks.CallAll(cb => cb.WaistSizeChanged(this));
            }
        }

        private double _theta = -1; // Divergence
        public double Theta
        {
            get => _theta;
            set
            {
                if (_theta == value)
                    return;
                _theta = value;

                SetWidths();
                _callbacks.CallAll(cb => cb.DivergenceChanged(this));
            }
        }

        private double _lambda = -1;
        /// <summary>
        /// Has no equality check and raises no event. It affects Theta only through SetDivergence,
        /// once M2 and W0 are also valid.
        /// </summary>
        public double Lambda   // Wavelength in nm
        {
            get => _lambda;
            set
            {
                _lambda = value;
                SetDivergence();
            }
        }

        private double _m2 = -1;
        /// <summary>
        /// Works like Lambda: it only feeds SetDivergence and notifies nobody directly.
        /// </summary>
        public double M2 // M Squared
        {
            get => _m2;
            set
            {
                _m2 = value;
                SetDivergence();
            }
        }

        public NoiseDistribution NoiseDistribution => _noise.NoiseType;

        /// <summary>
        /// Clamped to 30..70 before it reaches the noise generator.
        /// </summary>
        public double SNR
        {
            get => _noise.NoiseDB;
            set => _noise.NoiseDB = Math.Min(Math.Max(value, 30), 70);
        }

        public double NoiseDCOffset
        {
            get => _noise.OffsetDC;
            // Clamped to -10..10.
            set => _noise.OffsetDC = Math.Min(Math.Max(value, -10), 10);
        }

        private double _astigmatism = 0.0; // Astigmatism (0 means symmetrical beam)
        /// <summary>
        /// The sign decides which axis reaches focus first along Z (see SetWidths).
        /// </summary>
        public double Astigmatism
        {
            get => _astigmatism;
            set
            {
                if (_astigmatism == value)
                    return;
                _astigmatism = value;
                SetWidths();
                _callbacks.CallAll(cb => cb.AstigmatismChanged(this));
            }
        }

        /**
         * The beam geometry is a more accurate method of determining beam width along
         * the Z axis. This is useful for systems which do not use Gaussian beams or have
         * other issues that make modeling the beam off of a waist alone insufficient.
         *
         * Assigning this property will override any other property assigned for Z, W0, and
         * the Theta values as these are based off of those values. */
        private BeamGeometry _beamGeometry;

        /// <summary>
        /// Write-only. It copies the six values into a private BeamGeometry but does not recompute,
        /// so the override shows up at the next SetWidths call, for example the next ZLoc change.
        /// </summary>
        public IBeamGeometry Geometry
        {
            set => _beamGeometry = new BeamGeometry(value);
        }
        /// <summary>
        /// Models each axis with its own waist position, width and divergence, using the same units
        /// as the waist model. Setting Z recomputes both widths at once.
        /// </summary>
        class BeamGeometry
        {
            public BeamGeometry(IBeamGeometry geom)
                : this(
                    geom.XWaistZLocation,
                    geom.XWaistWidth,
                    geom.XDivergence,
                    geom.YWaistZLocation,
                    geom.YWaistWidth,
                    geom.YDivergence
                )
            { }

            public BeamGeometry(double xWaistZLocation, double xWaistWidth, double xDivergence, double yWaistZLocation, double yWaistWidth, double yDivergence)
            {
                XWaistZLocation = xWaistZLocation;
                XWaistWidth = xWaistWidth;
                XDivergence = xDivergence;
                YWaistZLocation = yWaistZLocation;
                YWaistWidth = yWaistWidth;
                YDivergence = yDivergence;
            }

            public readonly double XWaistZLocation;
            public readonly double XWaistWidth;
            public readonly double XDivergence;
            public readonly double YWaistZLocation;
            public readonly double YWaistWidth;
            public readonly double YDivergence;
            private double _z;
            private double _beamWidthX;
            private double _beamWidthY;


            public double BeamWidthX => _beamWidthX;
            public double BeamWidthY => _beamWidthY;

            public double Z
            {
                get => _z;
                set
                {
                    _z = value;
                    update();
                }
            }

            public bool IsValid => XWaistZLocation > 0 && XWaistWidth > 0 && XDivergence > 0
                && YWaistZLocation > 0 && YWaistWidth > 0 && YDivergence > 0;

            /// <summary>
            /// Uses the same hyperbolic width formula as SetWidths, but per axis and without
            /// astigmatism or ellipticity.
            /// </summary>
            private void update()
            {
                var dzXum = (_z - XWaistZLocation) * 1000;              // Convert z to microns
                var thetaXrad = XDivergence / 1000;                     // convert theta from mrad to radians
                _beamWidthX = Math.Sqrt(XWaistWidth * XWaistWidth + thetaXrad * thetaXrad * dzXum * dzXum);

                var dzYum = (_z - YWaistZLocation) * 1000;              // Convert z to microns
                var thetaYrad = YDivergence / 1000;                     // convert theta from mrad to radians
                _beamWidthY = Math.Sqrt(YWaistWidth * YWaistWidth + thetaYrad * thetaYrad * dzYum * dzYum);
            }
        }
        /// <summary>
        /// The setter copies the given values into a private BeamAlignment tied to this simulator,
        /// so later edits to the caller's object are not seen. The returned object's setters do
        /// trigger recalculation, but assigning here does not.
        /// </summary>
        public IBeamAlignment Alignment
        {
            get => _beamAlignment;
            set => _beamAlignment = new BeamAlignment(value, this);
        }

        private readonly ServerChangeCollection<ICausticSimulatorChange> _callbacks = new ServerChangeCollection<ICausticSimulatorChange>();
        /// <summary>
        /// The as cast turns a listener that isn't an ICausticSimulatorChange into null before it
        /// is handed to the collection.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            ICausticSimulatorChange cb1 = callback as ICausticSimulatorChange;
            return _callbacks.AddCallback(cb1);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            ICausticSimulatorChange cb1 = callback as ICausticSimulatorChange;
            return _callbacks.RemoveCallback(cb1);
        }

        /// <summary>
        /// Replays only the six geometry and location notifications. Intensity, power and
        /// astigmatism events are not included.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (!(callback is ICausticSimulatorChange cb))
                return;

            cb.DivergenceChanged(this);
            cb.WaistSizeChanged(this);
            cb.WaisLocationChanged(this);
            cb.ZLocChanged(this);
            cb.XLocChanged(this);
            cb.YLocChanged(this);
        }

        /// <summary>
        /// θ = 4λM²/(πW0). With λ in nm and W0 in µm the result is in mrad: λ=1064, M2=1 and W0=500
        /// give about 2.709. The -1 defaults skip the calculation until all three inputs are set.
        /// </summary>
        private void SetDivergence()
        {
            if (M2 < 0 || Lambda < 0 || W0 <= 0)
                return;
            Theta = 4 * Lambda * M2 / (Math.PI * W0);
        }

        public void SetGaussianNoise()
        {
            _noise.NoiseType = NoiseDistribution.Gaussian;
        }

        public void SetNoNoise()
        {
            _noise.NoiseType = NoiseDistribution.None;
        }

        private readonly DataSourceChangeRouter _sourceSelectRouter;

        /// <summary>
        /// Unregisters the router so that later source changes no longer reach this instance.
        /// </summary>
        public void Dispose()
        {
            _sourceSelectConnect.RemoveCallbackSafe(_sourceSelectRouter);
        }

        /// <summary>
        /// Pixel centroid, -1 until CentroidX or CentroidY is assigned.
        /// </summary>
        private double _x0 = -1;
        private double _y0 = -1;
        private INoise _noise;
        private const double DEGREE_TO_RADIAN_FACTOR = Math.PI / 180.0;

        private double _twistZreference = -1;
        private double _twistZinterval = -1;
        /// <summary>
        /// Frame size in pixels, used for the frame format and to turn centroids into fractional
        /// locations.
        /// </summary>
        private const int Width = 320;
        private const int Height = 320;

        /// <summary>
        /// Turning it on keeps any existing alignment or creates one with zero drift and angle.
        /// Turning it off drops the alignment. Neither case recomputes the beam.
        /// </summary>
        public bool UseBeamAlignment
        {
            get => _beamAlignment is object;
            set
            {
                if(value)
                {
                    if (_beamAlignment is null)
                        _beamAlignment = new BeamAlignment(this);
                }
                else
                    _beamAlignment = null;
            }
        }

        private IBeamAlignment _beamAlignment;
        /// <summary>
        /// DxDz and DyDz are pixel drift per unit of Z, and BeamAngle is in degrees. Every setter
        /// calls back into SetWidths, so edits through the Alignment getter take effect
        /// immediately.
        /// </summary>
        private class BeamAlignment : IBeamAlignment
        {
            private CausticSimulator _sim;
            private double _dxdz;
            private double _dydz;
            private double _angle;
            public BeamAlignment(CausticSimulator sim, double dxdz = 0, double dydz = 0, double angle = 0) 
            {
                _sim = sim;
                _dxdz = dxdz;
                _dydz = dydz;
                _angle = angle;
            }
            public BeamAlignment(IBeamAlignment alignment, CausticSimulator sim)
            {
                _sim = sim;
                _dxdz = alignment.DxDz;
                _dydz = alignment.DyDz;
                _angle = alignment.BeamAngle;
            }
            public double DxDz
            {
                get => _dxdz;
                set
                {
                    _dxdz = value;
                    _sim.SetWidths();    
                }
            }

            public double DyDz 
            { 
                get => _dydz;
                set
                {
                    _dydz = value;
                    _sim.SetWidths(); ;
                }
            }

            public double BeamAngle 
            {
                get => _angle;
                set
                {
                    _angle = value;
                    _sim.SetWidths();
                }
            }
        }
    }
}
