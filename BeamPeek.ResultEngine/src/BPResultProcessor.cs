/*
 * Extends the base ResultProcessor so caustic calculations are kept in their own callback
 * collection and recalculated whenever the caustic data manager reports a change. ReceiveFrame
 * stores each frame. The first frame with data registers a router with the caustic data manager,
 * and from then on the router's DataChange event drives CausticDataChanged. That handler clears
 * all caustic results when there are no Z locations. Otherwise it feeds the stored frame and
 * apertured lines to every caustic calculation, then calculates the stale ones in dependency
 * order.
 */
using System;
using BeamPeek.Interfaces.ResultEngine;
using BeamPeekCommon.Routers;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.ResultEngine
{
    public class BPResultProcessor : ResultProcessor
    {
        private readonly CausticDataRouter _causticDataRouter;
        private bool _registeredWithRunManager;
        private ICausticDataManager _causticDataManager;
        private ISupportInterfaceX _resultEngineCLT;

        /// <summary>
        /// Holds the ICausticCalculation callbacks that AddCallback routes here instead of to the
        /// base class.
        /// </summary>
        private readonly ServerChangeCollection<ICalculation> _causticCalculations =
                new ServerChangeCollection<ICalculation>();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="resultEngineCLT"></param>
        /// <param name="partition"></param>
        public BPResultProcessor(ISupportInterfaceX resultEngineCLT, IPartition partition)
                : base(resultEngineCLT, new CalculationLocker(), partition)
        {
            _resultEngineCLT = resultEngineCLT;

            if (resultEngineCLT == null)
            {
                throw new ArgumentNullException(nameof(resultEngineCLT));
            }

            _causticDataRouter = new CausticDataRouter();
            // The handler is attached to the router here, but it receives nothing until
            // RegisterWithDataManger adds the router to the data manager.
            _causticDataRouter.DataChange += CausticDataChanged;
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets called when a frame can be processed
        /// </summary>
        public override void ReceiveFrame(IFrame frame)
        {
            // The frame is stored before the data check, so a null frame also reaches
            // CausticDataChanged, which then returns without updating anything.
            _currentFrame = frame;

            if (_currentFrame == null || !_currentFrame.HasData)
            {
                return;
            }

            // Registration waits for the first frame with data and happens once, because the flag
            // is set only after AddCallback succeeds.
            if (!_registeredWithRunManager)
            {
                RegisterWithDataManger();
            }

            base.ReceiveFrame(frame);
        }

        private void RegisterWithDataManger()
        {
            _causticDataManager =
                    _resultEngineCLT.GetInterfaceX(
                            BeamPeekResultEngineInterfaces.CAUSTIC_DATA_MANAGER.ToString()) as ICausticDataManager;

            // A false return throws before the flag is set, so the exception leaves ReceiveFrame
            // and the next frame with data tries to register again.
            if (!_causticDataManager.AddCallback(_causticDataRouter))
            {
                throw new InvalidOperationException(
                        "Result processor is unable to register with data manager");
            }

            _registeredWithRunManager = true;
            // Auto aperture is switched on only after registration with the caustic data manager
            // has succeeded.
            _autoAperture.IsEnabled = true;
        }

        private void CausticDataChanged(object sender)
        {
            if (!(sender is ICausticDataManager causticDataManager))
            {
                return;
            }

            // With no Z locations, every caustic calculation has its results cleared instead of
            // being recalculated, even when no frame has arrived yet.
            if (causticDataManager.ZLocations.Count == 0)
            {
                _causticCalculations.CallAll(cb => cb.ClearResultValues());
                return;
            }

            if (_currentFrame == null)
            {
                return;
            }

            // Update all the caustic calculations first, so we can update the results
            _causticCalculations.CallAll(cb => cb.ReceiveData(_currentFrame, _aperturedLines));

            // Now update the results, each after the results it reads
            DependencyOrder(_causticCalculations.GetCallbacks()).ForEach(cb =>
            {
                // Calculations that are already current are skipped, so SafeCalculate runs only
                // for stale ones.
                if (!cb.IsCurrent)
                {
                    cb.SafeCalculate();
                }
            });
        }

        /// <inheritdoc />
        public override bool AddCallback(IServerChange callback)
        {
            // Caustic calculations are not passed to the base class, so CausticDataChanged is the
            // only path in this class that feeds and calculates them.
            if (callback is ICausticCalculation cc)
            {
                return _causticCalculations.AddCallback(cc);
            }

            return base.AddCallback(callback);
        }

        /// <inheritdoc />
        public override bool RemoveCallback(IServerChange callback)
        {
            if (callback is ICausticCalculation cc)
            {
                return _causticCalculations.RemoveCallback(cc);
            }

            return base.RemoveCallback(callback);
        }
    }
}
