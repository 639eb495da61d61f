/*
 * Converts a translator's state-change callbacks into an IObservable<Unit>. Each subscription
 * creates its own router, emits Unit for every StateChange, and registers and refreshes the router
 * when the translator supports server change. Disposing the subscription detaches the handler and
 * removes the callback. Nothing happens until someone subscribes.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EvsaLix;
using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI;
using EvsaLix.UI.Results;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Results
{
    public static class TranslatorExtensions
    {
        public static IObservable<Unit> ObserveStateChange(this ITranslateResults translator) =>
            Observable.Create<Unit>(
                obs =>
                    {
                        var router = new TranslatedResultStateChangeRouter();
                        Void_Object handler = _ => obs.OnNext(Unit.Default);
                        router.StateChange += handler;
                        // A translator without ISupportServerChange never gets the router
                        // registered, so the sequence stays silent and never completes.
                        var server = translator as ISupportServerChange;
                        server?.AddCallback(router);
                        server?.EventRefresh(router);

                        return () =>
                               {
                                router.StateChange -= handler;
                                server?.RemoveCallback(router);
                               };
                    });
    }
}
