/*
 * Derives a z limit from the beam-width waist-location result and the total power/energy result,
 * and reports it to IDamageCalculatorChange listeners. Each result feeds a ResultChangeRouter
 * whose handler stores the latest value and recomputes the limit. The ZLimit setter notifies
 * listeners only when the computed value actually changes.
 */
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.ResultEngine;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System;

namespace BeamPeek.ResultEngine
{
    public class DamageCalculator : IDamageCalculator
    {
        private IResult _powerResult;
        private IResult _waistLocation;
        private ResultChangeRouter _powerChange;
        private ResultChangeRouter _waistChange;
        private double? _waist;
        private double? _power;
        private double _zLimit;
        private readonly ServerChangeCollection<IDamageCalculatorChange> _callbacks = new ServerChangeCollection<IDamageCalculatorChange>();
        public DamageCalculator(ISupportGetInterfaceX resultEngine)
        {
            if (resultEngine == null)
            {
                throw new InvalidOperationException("DamageCalculator failed to get result engine");
            }
            // Result names are composed as the BEAM_WIDTH interface name, a dot and the result
            // key. Either lookup failing aborts construction.
            _waistLocation = resultEngine.GetInterfaceX($"{ResultEngineInterfaces.BEAM_WIDTH}.{"z02"}") as IResult ?? throw new InvalidOperationException("DamageCalculator can't locate WAIST_LOCATION");
            _powerResult = resultEngine.GetInterfaceX($"{ResultEngineInterfaces.BEAM_WIDTH}.{"powerEnergyTotal_PE_"}") as IResult ?? throw new InvalidOperationException("DamageCalculator can't locate TOTAL_PE");

            _waistChange = new ResultChangeRouter();
            _waistLocation.AddCallback(_waistChange);
            // The router hands over a nullable value. Null clears the stored waist, and
            // UpdateZLimit then falls back to the offset alone.
            _waistChange.ResultChange += (double? e) =>
            {
                _waist = e;
                UpdateZLimit();
            };

            _powerChange = new ResultChangeRouter();
            _powerResult.AddCallback(_powerChange);
            _powerChange.ResultChange += (double? e) =>
            {
                _power = e;
                UpdateZLimit();
            };

            // Runs once with both inputs null, so ZLimit starts at -5.
            UpdateZLimit();
        }

        /// <summary>
        /// The offset is -5, or -10 when power is strictly between 5 and 300, and it is added to
        /// the waist when a waist is known. For example, waist 12 with power 100 gives 2, while
        /// power 300 gives 7.
        /// </summary>
        private void UpdateZLimit()
        {
            double z = -5.0;
            if (_power != null)
            {
                if (_power > 5 && _power < 300)
                {
                    z = -10.0;
                }
            }
            if (_waist != null)
            {
                ZLimit = _waist.Value + z;
            }
            else
            {
                ZLimit = z;
            }
        }

        public bool AddCallback(IServerChange callback)
        {
            // A callback of the wrong type is passed on as null by the as cast.
            return _callbacks.AddCallback(callback as IDamageCalculatorChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IDamageCalculatorChange);
        }

        /// <summary>
        /// Sends the current limit to one listener. Any other callback type throws instead of being
        /// ignored.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is IDamageCalculatorChange cb)
            {
                cb.ZLimitChange(this);
                return;
            }
            throw new InvalidOperationException("Invalid callback passed to DamageCalculator event refresh");
        }


        public double ZLimit
        {
            get => _zLimit;
            private set
            {
                // Exact double comparison; any different value, however small the change,
                // notifies.
                if (_zLimit == value)
                {
                    return;
                }
                _zLimit = value;
                _callbacks.CallAll(cb => cb.ZLimitChange(this));
            }
        }
    }
}
