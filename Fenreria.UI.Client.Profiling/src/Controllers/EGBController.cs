/*
 * Wraps an IEGB interface for black level, exposure and gain. The controller reads the three
 * ranges once during construction. The values are exposed as properties whose setters send
 * failures to the consumer's error handler instead of throwing. Change notifications come from an
 * EGBRouter that is registered with the raw data source support server and unregistered on
 * disposal, when the server is looked up again and a null result is tolerated.
 */
using System;
using System.Reactive.Disposables;
using EvsaLix.Extensions;
using EvsaLix.Extensions.ValueTypes;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    public class EGBController : DisposableBase, IEGBController
    {
        #region Fields

        private readonly IConsumer _consumer;
        private readonly IEGB _egb;
        /// <summary>
        /// Created per instance and named after this class; the change observables below come from
        /// it.
        /// </summary>
        private readonly EGBRouter _egbRouter = new EGBRouter(nameof(EGBController));

        #endregion Fields

        #region Constructors

        public EGBController(IEGB egb, IConsumer consumer, ITrunkFactory trunkFactory)
        {
            if (trunkFactory == null) throw new ArgumentNullException(nameof(trunkFactory));

            _egb = egb ?? throw new ArgumentNullException(nameof(egb));
            _consumer = consumer ?? throw new ArgumentNullException(nameof(consumer));

            BlackLevelChange = _egbRouter.ObserveBlackLevelChange();
            ExposureChange = _egbRouter.ObserveExposureChange();
            GainChange = _egbRouter.ObserveGainChange();
            ExposureRangeChange = _egbRouter.ObserveExposureRangeChange();

            // Ranges are read only here. ExposureRangeChange notifications pass through to
            // subscribers without updating ExposureRange. Gain and exposure range failures
            // propagate out of the constructor, unlike black level failures.
            GetBlackLevelRange();
            GetGainRange();
            GetExposureRange();

            var egbServerChange = trunkFactory.GetSupportServer(CoreLogicType.RawDataSource);
            egbServerChange.AddCallback(_egbRouter);
            // The refresh follows registration and uses the same router instance.
            egbServerChange.EventRefresh(_egbRouter);
            Disposable.Create(() => trunkFactory.GetSupportServer(CoreLogicType.RawDataSource)?.RemoveCallbackSafe(_egbRouter)).DisposeWith(this);
        }

        #endregion Constructors

        #region IEGBController Implementation

        #region Properties

        public IObservable<int> BlackLevelChange { get; }

        public IObservable<double> ExposureChange { get; }

        public IObservable<RangeWithUnits<double>> ExposureRangeChange { get; }

        public IObservable<double> GainChange { get; }

        public int BlackLevel
        {
            get { return _egb.Blacklevel; }
            set
            {
                // Errors never escape the setter; they go to CoreErrorHandler, and the getter then
                // returns whatever the device still holds.
                try
                {
                    _egb.Blacklevel = value;
                }
                catch (Exception e)
                {
                    _consumer.CoreErrorHandler(e);
                }
            }
        }

        public double Exposure
        {
            get { return _egb.Exposure; }
            set
            {
                try
                {
                    _egb.Exposure = value;
                }
                catch (Exception e)
                {
                    _consumer.CoreErrorHandler(e);
                }
            }
        }

        public double Gain
        {
            get { return _egb.Gain; }
            set
            {
                try
                {
                    _egb.Gain = value;
                }
                catch (Exception e)
                {
                    _consumer.CoreErrorHandler(e);
                }
            }
        }

        public Range<int> BlackLevelRange { get; private set; }

        public RangeWithUnits<double> ExposureRange { get; private set; }

        public RangeWithUnits<double> GainRange { get; private set; }

        #endregion Properties

        #endregion IEGBController Implementation

        private void GetBlackLevelRange()
        {
            try
            {
                // A device that throws NotImplementedException or NotSupportedException gets a
                // 0..0 range with step 1; any other exception propagates.
                _egb.GetBlacklevelRange(out int min, out int max);
                BlackLevelRange = new Range<int>(min, max, 1);
            }
            catch (NotImplementedException)
            {
                BlackLevelRange = new Range<int>(0, 0, 1);
            }
            catch (NotSupportedException)
            {
                BlackLevelRange = new Range<int>(0, 0, 1);
            }
        }

        private void GetExposureRange()
        {
            // There is no fallback here, so any exception from the device call propagates to the
            // constructor.
            _egb.GetExposureRange(out double min, out double max, out double step, out string units);
            ExposureRange = new RangeWithUnits<double>(min, max, step, units);
        }

        private void GetGainRange()
        {
            _egb.GetGainRange(out double min, out double max, out double step, out string units);
            GainRange = new RangeWithUnits<double>(min, max, step, units);
        }
    }
}
