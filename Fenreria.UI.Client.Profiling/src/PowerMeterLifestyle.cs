/*
 * Ties scoped registrations to the selected power meter, in the same way the data source lifestyle
 * does for data sources. A shared instance keeps the controller, the current scope and a lock. The
 * scope is created on the first resolve while a meter is selected, and it is disposed when the
 * meter is being changed or when no meter is selected.
 */
using System;
using SimpleInjector;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.UI.Client.Controllers;

namespace Fenreria.UI.Client
{
   public class PowerMeterLifestyle : ScopedLifestyle
   {
      private readonly object _gate = new object();

      private static readonly Lazy<PowerMeterLifestyle> _current = new Lazy<PowerMeterLifestyle>(() => new PowerMeterLifestyle(nameof(PowerMeterLifestyle)), true);
      private IPowerMeterController _controller;
      private Scope _currentScope;


      private PowerMeterLifestyle(string name)
        : base(name) {}


      public static PowerMeterLifestyle Current => _current.Value;


      protected override Func<Scope> CreateCurrentScopeProvider(Container container)
      {
         lock (_gate)
         {
            if(_controller == null)
            {
               // Resolved and subscribed only once, on the first provider request, under the lock
               // so that concurrent first calls cannot subscribe twice.
               _controller = container.GetInstance<IPowerMeterController>();

               _controller.PowerMeterSelecting.
                           Subscribe(_ =>
                                     {
                                        // Takes the same lock as the provider, so a resolve cannot
                                        // hand out the scope while it is being disposed.
                                        lock (_gate)
                                        {
                                           DisposeScope(_currentScope);
                                           _currentScope = null;
                                        }
                                     });
            }
         }

         return () =>
                {
                   lock (_gate)
                   {
                      IPMInfo powerMeter;
                      try {
                         // A throwing controller counts as no power meter.
                         powerMeter = _controller.CurrentPowerMeter;
                      } catch { powerMeter = null; }

                      // No Power Meter, so get rid of the scope:
                      if (powerMeter == null)
                      {
                         DisposeScope(_currentScope);
                         _currentScope = null;
                      }
                      // A Power Meter scope: return the appropriate scope:
                      else if(_currentScope == null)
                      {
                         _currentScope = new Scope(container);
                      }

                      return _currentScope;
                   }
                };
      }

      /// <summary>
      /// Remoting and socket failures raised while disposing are ignored; scope may be null.
      /// </summary>
      private static void DisposeScope(Scope scope)
      {
         try
         {
            scope?.Dispose();
         }
         catch(System.Runtime.Remoting.RemotingException) { }
         catch(System.Net.Sockets.SocketException)         { }

         return;
      }
   }
}
