/*
 * Ties the lifetime of scoped registrations to the selected data source. One shared instance holds
 * the controller, the active scope and a lock. The provider it returns to the container hands out
 * one scope while a data source is selected, and disposes that scope when none is selected.
 * Selecting another data source also disposes the scope, through the controller's event, so the
 * next resolve builds a fresh one.
 */
using System;
using SimpleInjector;
using Fenreria.Interfaces.DataSource;
using Fenreria.UI.Client.Controllers;

namespace Fenreria.UI.Client
{
   public class DataSourceLifestyle : ScopedLifestyle
   {
      private readonly object _gate = new object();
      
      /// <summary>
      /// Lazy with thread safety enabled builds the one instance at most once, even if Current is
      /// first read from several threads at the same time.
      /// </summary>
      private static readonly Lazy<DataSourceLifestyle> _current = new Lazy<DataSourceLifestyle>(() => new DataSourceLifestyle(nameof(DataSourceLifestyle)), true);
      private IDataSourceController _controller;
      private Scope _currentScope;


      private DataSourceLifestyle(string name)
        : base(name) {}


      public static DataSourceLifestyle Current => _current.Value;


      protected override Func<Scope> CreateCurrentScopeProvider(Container container)
      {
         lock (_gate)
         {
            if(_controller == null)
            {
               // The controller is resolved only on the first provider request and then kept, so
               // the subscription below is made only once.
               _controller = container.GetInstance<IDataSourceController>();

               _controller.DataSourceSelecting.
                           Subscribe(_ =>
                                     {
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
                      IDSInfo dataSource;
                      // Any exception while reading the current data source is treated as no data
                      // source, which disposes the scope.
                      try {
                         dataSource = _controller.CurrentDataSource;
                      } catch { dataSource = null; }

                      // No data source, so get rid of the scope:
                      if (dataSource == null)
                      {
                         // The field is cleared too, so a later resolve with a data source
                         // builds a fresh scope.
                         DisposeScope(_currentScope);
                         _currentScope = null;
                      }
                      // A data source: return the appropriate scope:
                      else if (_currentScope == null)
                      {
                         _currentScope = new Scope(container);
                      }

                      return _currentScope;
                   }
                };
      }

      /// <summary>
      /// Remoting and socket exceptions raised by the scoped instances are swallowed, so the caller
      /// still goes on to clear its field; a null scope is allowed.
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
