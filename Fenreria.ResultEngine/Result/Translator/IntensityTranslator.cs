using System;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.Translator
{
    /// <summary>
    /// Translates pixel intensities of the engine's frames, whose full scale is about
    /// int.MaxValue (raw counts shifted left by the frame's NormalizedShift), back into the
    /// camera's counts: a 12-bit frame's full scale is 4095. Before the first frame values stay
    /// as they are. Tells its listeners (<see cref="ITranslatorStateChange"/>) when a frame comes
    /// with another scale.
    /// </summary>
    public class IntensityTranslator : MarshalByRefObject, ITranslateResults, ISupportServerChange, IResultProcessingChange
    {
        private readonly ServerChangeCollection<ITranslatorStateChange> _callbacks = new ServerChangeCollection<ITranslatorStateChange>();
        private readonly ResultEngineCLT _engine;
        private int _shift;

        public IntensityTranslator(ResultEngineCLT engine)
        {
            _engine = engine;
            (engine.GetInterfaceX(ResultEngineInterfaces.ProcessorMonitor.ToString()) as ISupportServerChange)?.AddCallback(this);
        }

        public string Units => "counts";

        public string DefaultFormat => "F0";

        public double Translate(double value) => value / (1L << _shift);

        public double TranslateToBase(double value) => value * (1L << _shift);

        /// <summary>
        /// The frame the engine starts on sets the scale.
        /// </summary>
        public void ProcessingStarted(object sender)
        {
            var shift = _engine.Frame?.NormalizedShift ?? 0;
            if (shift == _shift)
                return;

            _shift = shift;
            _callbacks.CallAll(c => c.StateChange(this));
        }

        public void ProcessingFinished(object sender)
        {
        }

        public bool AddCallback(IServerChange callback) => _callbacks.AddCallback(callback as ITranslatorStateChange);

        public bool RemoveCallback(IServerChange callback) => _callbacks.RemoveCallback(callback as ITranslatorStateChange);

        public void EventRefresh(IServerChange callback) => (callback as ITranslatorStateChange)?.StateChange(this);
    }
}
