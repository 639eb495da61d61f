/*
 * Tracks whether a curve fit can be made from three built-in results fetched from the result
 * engine, and tells registered IBPCurveFitAvailable callbacks when that changes. Availability is
 * re-evaluated only when IsAvailable is read. The getter compares the cached flag with a fresh
 * check, flips it on a difference and notifies every callback. EventRefresh sends the cached flag
 * to one callback without checking again.
 */
using System;
using BeamPeek.Interfaces.ResultEngine;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.ResultEngine
{
    public class BPCurveFitNotifier : IBPCurveFitNotifier, ISupportServerChange
    {
        private bool _fitAvailable;
        private IResult _z02, _w02, _theta02;
        private string _uniqueKey = Guid.NewGuid().ToString();
        private ISupportGetInterfaceX _resultEngine;
        private ServerChangeCollection<IBPCurveFitAvailable> _callbacks =
                new ServerChangeCollection<IBPCurveFitAvailable>();

        public BPCurveFitNotifier(ISupportGetInterfaceX resultEngine)
        {
            _resultEngine = resultEngine;

            if (_resultEngine == null)
            {
                throw new ArgumentNullException(nameof(ResultEngine));
            }

            // Each result is looked up once and kept; CheckAvailable reads their current Value on
            // every check.
            _z02 = resultEngine.GetInterfaceX(
                    $"{ResultEngineInterfaces.BuiltIn}.z02") as IResult;
            _w02 = resultEngine.GetInterfaceX(
                    $"{ResultEngineInterfaces.BuiltIn}.w02") as IResult;
            _theta02 = resultEngine.GetInterfaceX(
                    $"{ResultEngineInterfaces.BuiltIn}.theta02") as IResult;
        }

        /// <inheritdoc />
        public bool AddCallback(IServerChange callback)
        {
            // The cast turns a callback of any other type into null before it reaches the
            // collection.
            return _callbacks.AddCallback(callback as IBPCurveFitAvailable);
        }

        /// <inheritdoc />
        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IBPCurveFitAvailable);
        }

        public void EventRefresh(IServerChange callback)
        {
            if (callback is IBPCurveFitAvailable cb)
            {
                cb.FitAvailable(_fitAvailable);
            }
        }

        public bool IsAvailable
        {
            get
            {
                // Example: the cached flag is false and all three values are present with theta02
                // at 0. The flag becomes true and each callback gets FitAvailable(true). A second
                // read with nothing changed notifies nobody.
                if (_fitAvailable != CheckAvailable())
                {
                    _fitAvailable = !_fitAvailable;

                    foreach (var cb in _callbacks.GetCallbacks())
                    {
                        cb.FitAvailable(_fitAvailable);
                    }
                }

                return _fitAvailable;
            }
        }

        private bool CheckAvailable()
        {
            // theta02 must be present and not negative, so a value of exactly 0 still counts as
            // available.
            if (_z02.Value != null &&
                    _w02.Value != null &&
                    _theta02.Value != null &&
                    _theta02.Value >= 0)
            {
                return true;
            }

            return false;
        }
    }
}
