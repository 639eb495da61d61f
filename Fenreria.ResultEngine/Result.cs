/*
 * Holds one named result of a calculation and sends each change of its value, object value, ISO
 * state, ISO reference or pass/fail state to its IResultChange listeners. Each of those setters
 * stores the new value first and then calls every listener. EventRefresh sends the current state
 * to a single listener. Group, Min, Max and the other plain properties change without telling
 * anyone.
 */
using System;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// A result owned by a calculation; every change is sent to its callbacks.
    /// </summary>
    public class Result : MarshalByRefObject, IResult
    {
        /// <summary>
        /// Created with the result's name; holds the listeners that the notifying setters call.
        /// </summary>
        private readonly ServerChangeCollection<IResultChange> _callbacks;
        private double? _value;
        private object _oValue;
        private bool _iso;
        private string _isoReference;
        /// <summary>
        /// Stays NotSet until a pass/fail state is assigned.
        /// </summary>
        private PassFail _passed = PassFail.NotSet;

        public Result(string name, ResultType resultType, Calculation calculation)
        {
            Name = name;
            ResultType = resultType;
            Calculation = calculation;
            // Results support statistics unless a calculation turns this off.
            StatisticsSupported = true;
            _callbacks = new ServerChangeCollection<IResultChange>(name);
        }

        public string Name { get; }

        public ResultType ResultType { get; }

        public Calculation Calculation { get; }

        public double? Value
        {
            get => _value;
            set
            {
                _value = value;
                // Listeners are called on every assignment, even when the new value equals the old
                // one.
                _callbacks.CallAll(c => c.ResultChange(value));
            }
        }

        public object OValue
        {
            get => _oValue;
            set
            {
                _oValue = value;
                _callbacks.CallAll(c => c.OResultChange(value));
            }
        }

        public bool ISO
        {
            get => _iso;
            set
            {
                _iso = value;
                // ISO and ISOReference both raise IsoChange with the whole result, so a listener
                // reads both fields from it.
                _callbacks.CallAll(c => c.IsoChange(this));
            }
        }

        public string ISOReference
        {
            get => _isoReference;
            set
            {
                _isoReference = value;
                _callbacks.CallAll(c => c.IsoChange(this));
            }
        }

        public string Group { get; set; }

        public bool IsHidden { get; private set; }

        public void Hide()
        {
            IsHidden = true;
        }

        public bool StatisticsSupported { get; set; }

        /// <summary>
        /// The result translator rebuilds a cached translated result once its result is dead.
        /// </summary>
        public bool IsDead { get; internal set; }

        public double Min { get; set; }

        public double Max { get; set; }

        public bool PassFailEnabled { get; set; }

        public PassFail Passed
        {
            get => _passed;
            set
            {
                _passed = value;
                _callbacks.CallAll(c => c.PassedChange(this));
            }
        }

        public bool AddCallback(IServerChange callback)
        {
            // Callbacks are stored as IResultChange, and the collection's answer is returned as
            // is.
            return _callbacks.AddCallback(callback as IResultChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IResultChange);
        }

        /// <summary>
        /// Sends the value, the object value, the ISO state and the pass/fail state.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            // A callback that is not an IResultChange receives nothing.
            if (callback is IResultChange change)
            {
                change.ResultChange(_value);
                change.OResultChange(_oValue);
                change.IsoChange(this);
                change.PassedChange(this);
            }
        }
    }
}
