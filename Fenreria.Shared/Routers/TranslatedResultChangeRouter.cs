/*
 * Relays each ITranslatedResultChange call to a matching event. Unlike the sender-only routers,
 * most calls carry the new value itself: number, object, date, units, pass/fail, the ISO flag and
 * its reference, format and display name. Only TranslatorChange passes a sender. A call with no
 * subscriber does nothing.
 */
using System;
using EvsaLix.Results;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Turns a translated result's change calls into events.
    /// </summary>
    public class TranslatedResultChangeRouter : MarshalByRefObject, ITranslatedResultChange
    {
        /// <summary>
        /// Because it is declared inside the class, outside subscribers name it
        /// TranslatedResultChangeRouter.Void_PassFail.
        /// </summary>
        public delegate void Void_PassFail(PassFail passed);

        public event Void_NullableDouble ResultChange;
        public event Void_Object OResultChange;
        public event Void_NullableDateTime DateTimeResultChange;
        public event Void_String UnitsChange;
        public event Void_PassFail PassedChange;
        /// <summary>
        /// Carries two values in one call: the ISO flag and its reference string.
        /// </summary>
        public event Void_BoolString IsoChange;
        public event Void_String FormatChange;
        public event Void_String DisplayNameChange;
        public event Void_Object TranslatorChange;

        void ITranslatedResultChange.ResultChange(double? value) => ResultChange?.Invoke(value);
        void ITranslatedResultChange.OResultChange(object value) => OResultChange?.Invoke(value);
        /// <summary>
        /// A null date or number is passed on as null, so handlers must accept it.
        /// </summary>
        void ITranslatedResultChange.DateTimeResultChange(DateTime? value) => DateTimeResultChange?.Invoke(value);
        void ITranslatedResultChange.UnitsChange(string units) => UnitsChange?.Invoke(units);
        void ITranslatedResultChange.PassedChange(PassFail passed) => PassedChange?.Invoke(passed);
        void ITranslatedResultChange.IsoChange(bool iso, string isoReference) => IsoChange?.Invoke(iso, isoReference);
        void ITranslatedResultChange.FormatChange(string format) => FormatChange?.Invoke(format);
        void ITranslatedResultChange.DisplayNameChange(string displayName) => DisplayNameChange?.Invoke(displayName);
        void ITranslatedResultChange.TranslatorChange(object sender) => TranslatorChange?.Invoke(sender);
    }
}
