/*
 * Turns the three change events of a NoiseRouter into observable streams. A handler is attached
 * only when a stream is subscribed, each subscriber gets its own handler, and disposing a
 * subscription detaches that handler. The sequences never complete on their own.
 */
#region MODULES

using System;
using System.Reactive.Linq;
using Fenreria.Interfaces.Events;
using Fenreria.Shared.Routers;

// ReSharper disable once CheckNamespace

#endregion

namespace BeamPeek.UI.Controllers
{
   public static class RouterExtensions
   {
      public static IObservable<Object> ObserveDBChange(this NoiseRouter router) 
         => Observable.Create<object>(obs =>
         {            
            // The delegate is kept in a local so that the same instance is removed on dispose; a
            // newly created delegate would not match the one that was added.
            var handler = new Void_Object(obs.OnNext);
            router.NoiseDBChange += handler;
 
            return () => router.NoiseDBChange -= handler;
         });

      public static IObservable<Object> ObserveOffsetDCChange(this NoiseRouter router) 
         => Observable.Create<object>(obs =>
         {            
            var handler = new Void_Object(obs.OnNext);
            router.OffsetDCChange += handler;
 
            return () => router.OffsetDCChange -= handler;
         });

      /// <summary>
      /// Follows the same attach and detach pattern as the two methods above, for the noise type
      /// event.
      /// </summary>
      public static IObservable<Object> ObserveNoiseTypeChange(this NoiseRouter router) 
         => Observable.Create<object>(obs =>
         {            
            var handler = new Void_Object(obs.OnNext);
            router.NoiseTypeChange += handler;
 
            return () => router.NoiseTypeChange -= handler;
         });
   }
}
