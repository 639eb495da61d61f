/*
 * Turns the change events of the two result-change routers into Rx observables, one extension
 * method per event. Each method uses Observable.Create, so no handler is attached until something
 * subscribes. Every subscription attaches its own handler, and the disposable it returns detaches
 * exactly that handler. Values are pushed with OnNext on whatever thread raises the event, and the
 * sequences never complete or error on their own. Events on the translated router carry their
 * value directly, while events on the plain router carry an object that is cast to IResult.
 */
using EvsaLix.Results;
using Fenreria.Interfaces.Events;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.ResultEngine;
using Fenreria.Shared.Routers;

namespace Fenreria.UI.Client.Results
{
    public static class ResultExtensions
    {
        public static IObservable<DateTime?> ObserveDateTimeValueChanged(this TranslatedResultChangeRouter resultChangeRouter)
        {
            return Observable.Create<DateTime?>(obs =>
            {
                // The delegate wraps obs.OnNext so each raised value goes straight to this
                // subscriber; the instance is kept in a local so the teardown can remove it.
                var handler = new Void_NullableDateTime(obs.OnNext);
                resultChangeRouter.DateTimeResultChange += handler;
                // Removal matches by delegate, so it must use this same handler instance; another
                // delegate would leave this subscriber's handler attached to the router.
                return () => resultChangeRouter.DateTimeResultChange -= handler;
            });
        }

        public static IObservable<string> ObserveDisplayNameChanged(this TranslatedResultChangeRouter resultChangeRouter)
        {
            return Observable.Create<string>(obs =>
            {
                var handler = new Void_String(obs.OnNext);
                resultChangeRouter.DisplayNameChange += handler;
                return () => resultChangeRouter.DisplayNameChange -= handler;
            });
        }

        public static IObservable<string> ObserveFormatChanged(this TranslatedResultChangeRouter resultChangeRouter)
        {
            return Observable.Create<string>(obs =>
            {
                var handler = new Void_String(obs.OnNext);
                resultChangeRouter.FormatChange += handler;
                return () => resultChangeRouter.FormatChange -= handler;
            });
        }

        public static IObservable<Tuple<bool, string>> ObserveIsoChanged(this TranslatedResultChangeRouter resultChangeRouter)
        {
            return Observable.Create<Tuple<bool, string>>(obs =>
            {
                // The event's two arguments are packed into one tuple, so a subscriber gets the
                // ISO flag and its reference together as Item1 and Item2 of a single notification.
                Void_BoolString handler = (iso, reference) => obs.OnNext(Tuple.Create(iso, reference));
                resultChangeRouter.IsoChange += handler;
                return () => resultChangeRouter.IsoChange -= handler;
            });
        }

        public static IObservable<Tuple<bool, string>> ObserveIsoChanged(this ResultChangeRouter resultChangeRouter)
        {
            return Observable.Create<Tuple<bool, string>>(obs =>
            {
                // The event passes only an object, which is cast to IResult; ISO and ISOReference
                // are read when the event fires. A sender that is not an IResult throws
                // InvalidCastException inside the handler, on the raising thread.
                Void_Object handler = s => obs.OnNext(Tuple.Create(((IResult) s).ISO, ((IResult) s).ISOReference));
                resultChangeRouter.IsoChange += handler;
                return () => resultChangeRouter.IsoChange -= handler;
            });
        }

        public static IObservable<object> ObserveOValueChanged(this TranslatedResultChangeRouter resultChangeRouter)
        {
            return Observable.Create<object>(obs =>
            {
                var handler = new Void_Object(obs.OnNext);
                resultChangeRouter.OResultChange += handler;
                return () => resultChangeRouter.OResultChange -= handler;
            });
        }

        /// <summary>
        /// This uses the same pattern as the translated overload, applied to the plain router's
        /// OResultChange event; the object is forwarded without any cast.
        /// </summary>
        public static IObservable<object> ObserveOValueChanged(this ResultChangeRouter resultChangeRouter)
        {
            return Observable.Create<object>(obs =>
            {
                var handler = new Void_Object(obs.OnNext);
                resultChangeRouter.OResultChange += handler;
                return () => resultChangeRouter.OResultChange -= handler;
            });
        }

        public static IObservable<PassFail> ObservePassFailChanged(this TranslatedResultChangeRouter resultChangeRouter)
        {
            return Observable.Create<PassFail>(obs =>
            {
                // This delegate type is the one nested in TranslatedResultChangeRouter, so it is
                // qualified here, unlike the other handler types.
                var handler = new TranslatedResultChangeRouter.Void_PassFail(obs.OnNext);
                resultChangeRouter.PassedChange += handler;
                return () => resultChangeRouter.PassedChange -= handler;
            });
        }

        public static IObservable<PassFail> ObservePassFailChanged(this ResultChangeRouter resultChangeRouter)
        {
            return Observable.Create<PassFail>(obs =>
            {
                // Passed is read from the sender cast to IResult, so subscribers see the result's
                // pass/fail state at the moment the event is raised.
                Void_Object handler = s => obs.OnNext(((IResult) s).Passed);
                resultChangeRouter.PassedChange += handler;
                return () => resultChangeRouter.PassedChange -= handler;
            });
        }

        public static IObservable<string> ObserveUnitsChanged(this TranslatedResultChangeRouter resultChangeRouter)
        {
            return Observable.Create<string>(obs =>
            {
                var handler = new Void_String(obs.OnNext);
                resultChangeRouter.UnitsChange += handler;
                return () => resultChangeRouter.UnitsChange -= handler;
            });
        }

        public static IObservable<double?> ObserveValueChanged(this TranslatedResultChangeRouter resultChangeRouter)
        {
            return Observable.Create<double?>(obs =>
            {
                var handler = new Void_NullableDouble(obs.OnNext);
                resultChangeRouter.ResultChange += handler;
                return () => resultChangeRouter.ResultChange -= handler;
            });
        }

        /// <summary>
        /// Both ValueChanged overloads hand the router's nullable double through unchanged, so a
        /// null value is emitted as null rather than skipped.
        /// </summary>
        public static IObservable<double?> ObserveValueChanged(this ResultChangeRouter resultChangeRouter)
        {
            return Observable.Create<double?>(obs =>
            {
                var handler = new Void_NullableDouble(obs.OnNext);
                resultChangeRouter.ResultChange += handler;
                return () => resultChangeRouter.ResultChange -= handler;
            });
        }
    }
}
