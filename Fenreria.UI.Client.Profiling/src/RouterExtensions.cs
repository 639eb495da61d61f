/*
 * Builds two-way view-model properties whose outside changes come from a router observable. Each
 * helper checks its arguments and calls the selector once to get the observable from the router.
 * It then passes that observable, with the property expression, the getter and setter and the
 * optional comparer and coercer, to the matching Create factory. The three helpers differ in the
 * property kind: an option list, a plain value, or a property whose type differs from the routed
 * value type.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EvsaLix.UI;
using EvsaLix.UI.ViewModels;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client
{
   public static partial class RouterExtensions
   {
      /// <summary>
      /// Option list variant; only options and property are checked for null before the selector is
      /// called.
      /// </summary>
      public static OptionListTwoWayProperty<TSetting> GetPropertyForRouteredOptionListValue<TViewModel, TSetting, TRouter> (
         this TViewModel                                  viewModel,
         Expression<Func<TViewModel, OptionDescriptor<TSetting>>> property,
         IEnumerable<OptionDescriptor<TSetting>>          options,
         TRouter                                          router,
         Func<TRouter, IObservable<TSetting>>             getRouterObservable,
         Func<TSetting>                                   getter,
         Action<TSetting>                                 setter,
         Func<TSetting, TSetting, bool>                   equalityComparer = null,
         Func<TSetting, TSetting>                         coercer = null)
         where TViewModel : ViewModelBase
         where TRouter : IServerChange
      {
         if(options == null)
         {
            throw new ArgumentNullException(nameof(options));
         }

         if(property == null)
         {
            throw new ArgumentNullException(nameof(property));
         }

         // The observable is taken once, at creation; a selector that returns a new stream on each
         // call is not called again by this method.
         var observable = getRouterObservable(router);

         // Getter and setter are wrapped in new delegates that call them on each read or write; a
         // null comparer or coercer is passed through as null.
         return OptionListTwoWayProperty.Create(viewModel, property, options, observable, () => getter(), value => setter(value), equalityComparer, coercer);
      }

      /// <summary>
      /// Plain value variant: router, selector, property, getter and setter must be non-null,
      /// otherwise an ArgumentNullException names the first missing one, in that order.
      /// </summary>
      public static TwoWayProperty<TSetting> GetPropertyForRouteredValue<TViewModel, TSetting, TRouter> (
         this TViewModel viewModel,
         Expression<Func<TViewModel, TSetting>> property,
         TRouter router,
         Func<TRouter, IObservable<TSetting>> getRouterObservable,
         Func<TSetting> getter,
         Action<TSetting> setter,
         Func<TSetting, TSetting, bool> equalityComparer = null,
         Func<TSetting, TSetting> coercer = null)
         where TViewModel : ViewModelBase
         where TRouter : IServerChange
      {
         if (router == null)
         {
            throw new ArgumentNullException(nameof(router));
         }

         if (getRouterObservable == null)
         {
            throw new ArgumentNullException(nameof(getRouterObservable));
         }

         if (property == null)
         {
            throw new ArgumentNullException(nameof(property));
         }

         if (getter == null)
         {
            throw new ArgumentNullException(nameof(getter));
         }

         if (setter == null)
         {
            throw new ArgumentNullException(nameof(setter));
         }

         var observable = getRouterObservable(router);

         return TwoWayProperty.Create(viewModel, property, observable, () => getter(), value => setter(value), equalityComparer, coercer);
      }

      /// <summary>
      /// Conversion variant: the property type TProperty differs from the routed type TValue, so
      /// the factory is also given toProperty and fromProperty to convert between them.
      /// </summary>
      public static TwoWayProperty<TProperty, TValue> GetPropertyForRouteredValue<TViewModel, TProperty, TValue, TRouter>(
         this TViewModel viewModel,
         Expression<Func<TViewModel, TProperty>> property,
         TRouter router,
         Func<TRouter, IObservable<TValue>> getRouterObservable,
         Func<TValue> getter,
         Action<TValue> setter,
         Func<TProperty, TValue> fromProperty,
         Func<TValue, TProperty> toProperty,
         Func<TValue, TValue, bool> equalityComparer = null,
         Func<TValue, TValue> coercer = null)
         where TViewModel : ViewModelBase
         where TRouter : IServerChange
      {
         if (router == null)
         {
            throw new ArgumentNullException(nameof(router));
         }

         if (getRouterObservable == null)
         {
            throw new ArgumentNullException(nameof(getRouterObservable));
         }

         if (property == null)
         {
            throw new ArgumentNullException(nameof(property));
         }

         if (getter == null)
         {
            throw new ArgumentNullException(nameof(getter));
         }

         if (setter == null)
         {
            throw new ArgumentNullException(nameof(setter));
         }

         var observable = getRouterObservable(router);

         // The factory takes toProperty before fromProperty, the reverse of this method's
         // parameter order.
         return TwoWayProperty.Create(viewModel, property, observable, toProperty, fromProperty, () => getter(), value => setter(value), equalityComparer, coercer);
      }
   }
}
