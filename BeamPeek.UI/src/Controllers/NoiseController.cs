/*
 * Exposes an INoise object as a controller. Its value properties read and write straight through
 * to the noise object, and each range property builds a new min/max/default range from out
 * parameters on every get. Change streams come from a NoiseRouter registered as a callback on the
 * noise object. Each stream turns a router notification into the current value, read from the
 * noise object at that moment. Disposing the controller removes the router callback.
 */
#region MODULES

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EvsaLix.Extensions;
using EvsaLix.Extensions.ValueTypes;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

#endregion

namespace BeamPeek.UI.Controllers
{
   public class NoiseController : DisposableBase, INoiseController
   {
      private readonly INoise _noise;
      public NoiseController(INoise noise)
      {
         _noise = noise ?? throw new ArgumentNullException(nameof(noise));
 
         // The router must be registered with the noise object before the observables are built on
         // it; it is also passed to EventRefresh.
         var noiseRouter = new NoiseRouter();
         _noise.AddCallback(noiseRouter);
         _noise.EventRefresh(noiseRouter);
 
         // The event payload is dropped and the property is read again, so subscribers get the
         // value as it is when the event fires.
         DecibelsChange      = noiseRouter.ObserveDBChange().Select(_ => _noise.NoiseDB);
         OffsetDCChange      = noiseRouter.ObserveOffsetDCChange().Select(_ => _noise.OffsetDC);
         NoiseDistributionChange = noiseRouter.ObserveNoiseTypeChange().Select(_ => _noise.NoiseType);

         // The removal is tied to the controller's disposal, so the callback stays registered for
         // the controller's whole lifetime.
         Disposable.Create(() => _noise.RemoveCallbackSafe(noiseRouter)).DisposeWith(this);
      }
      
      public double OffsetDC
      {
         get => _noise.OffsetDC;
         set => _noise.OffsetDC = value;
      }

      public IObservable<double> OffsetDCChange { get; }
      public RangeWithDefault<double> OffsetDCRange
      {
         get
         {
            // Nothing is cached, so a range that changes on the noise object shows up on the next
            // read.
            _noise.GetOffsetDCRange(out var minV, out var maxV, out var defV);
            return new RangeWithDefault<double>(minV, maxV, defV);
         }
      }
      public RangeWithDefault<double> DecibelRange
      {
         get
         {
            _noise.GetNoiseDBRange(out var minV, out var maxV, out var defV);
            return new RangeWithDefault<double>(minV, maxV, defV);
         }
      }
      public double Decibels
      {
         get => _noise.NoiseDB;
         set => _noise.NoiseDB = value;
      }

      public IObservable<double> DecibelsChange { get; }

      public NoiseDistribution NoiseDistribution
      {
         get => _noise.NoiseType;
         set => _noise.NoiseType = value;
      }

      public IObservable<NoiseDistribution> NoiseDistributionChange { get; }
   }
}
