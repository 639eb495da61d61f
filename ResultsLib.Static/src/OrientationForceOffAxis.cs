/*
 * Publishes a boolean "orientation" result in the "spatial" group that mirrors the dependent
 * result "Orientation_DoesNotForceOffAxis". InitializeDependentResults must run before Calculate,
 * because it fetches that dependent result and attaches the change router. Calculate copies its
 * value, and ISO change events from the router copy its ISO fields.
 */
using EvsaLix.Results;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace ResultsLib.Static
{
    /// <summary>
    /// This is a display result that is true/false
    /// If there are any axes that are forced off axis, then that result will show false.
    /// </summary>
    public class OrientationForceOffAxis : Calculation
    {
        #region Fields
        /// <summary>
        /// Output result that receives both the mirrored value and the ISO data.
        /// </summary>
        private readonly IResult _orientationForcesOffAxis;
        private readonly ResultChangeRouter _resultChangeRouter;
        private IResult _orientation;
        #endregion

        #region Constructors
        public OrientationForceOffAxis()
        {
            DefaultGroup = "spatial";
            Name = "orientation";
            _orientationForcesOffAxis = AddResult("orientation", ResultType.Bool);
            _resultChangeRouter = new ResultChangeRouter();
            // The handler is wired here but receives events only once InitializeDependentResults
            // attaches the router.
            _resultChangeRouter.IsoChange += _resultChangeRouter_IsoChange;
        }
        #endregion

        #region Methods
        public override void Calculate()
        {
            // Throws NullReferenceException if called before InitializeDependentResults has set
            // _orientation.
            _orientationForcesOffAxis.Value = _orientation.Value;
        }

        public override void InitializeDependentResults()
        {
            _orientation = GetDependentResult("Orientation_DoesNotForceOffAxis");
            _orientation.AddCallback(_resultChangeRouter);
            _orientation.EventRefresh(_resultChangeRouter);
        }

        private void _resultChangeRouter_IsoChange(object sender)
        {
            // Senders that are not IResult are ignored, leaving the ISO fields unchanged.
            if (sender is IResult result)
            {
                _orientationForcesOffAxis.ISO = result.ISO;
                _orientationForcesOffAxis.ISOReference = result.ISOReference;
            }
        }
        #endregion
    }
}
