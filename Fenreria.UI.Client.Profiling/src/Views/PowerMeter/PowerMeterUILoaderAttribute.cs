/*
 * Marks a UI loader type and limits it to power meters of the given types, rejecting listed types
 * that do not implement IPowerMeter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EvsaLix.Extensions;
using EvsaLix.UI.Views;
using Fenreria.Interfaces.PowerMeter;

namespace Fenreria.UI.Client.Views.PowerMeter
{
   public class PowerMeterUILoaderAttribute : OnDemandRibbonUILoaderAttribute
   {
      public PowerMeterUILoaderAttribute(Type loaderType, params Type[] powerMeterTypes)
         : base(loaderType)
      {
         foreach(var type in powerMeterTypes)
         {
            if (!typeof(IPowerMeter).IsAssignableFrom(type))
            {
               throw new InvalidEnumArgumentException($"The type {type} is not an IPowerMeter and cannot be used to define a power meter type.");
            }
         }

         PowerMeterTypes = powerMeterTypes;
      }

      public IReadOnlyList<Type> PowerMeterTypes { get; }

      public bool Matches(IPowerMeter powerMeter)
      {
         var powerMeterType = powerMeter.GetType();
         var powerMeterAssemblyName = powerMeterType.Assembly.GetName().Name + ".UI";
         // A loader in the meter's assembly name plus .UI, ignoring case, matches when no types
         // are listed or when any listed type is assignable from the meter type. Any other loader
         // needs such a listed type, so an empty list never matches there.
         if(LoaderType.Assembly.GetName().Name.CaseInsensitiveEquals(powerMeterAssemblyName))
            return !PowerMeterTypes.Any() || PowerMeterTypes.Any(t => t.IsAssignableFrom(powerMeterType));
         return PowerMeterTypes.Any() && PowerMeterTypes.Any(t => t.IsAssignableFrom(powerMeterType));
      }
   }
}
