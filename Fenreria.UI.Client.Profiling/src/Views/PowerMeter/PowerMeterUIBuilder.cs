/*
 * Loads and unloads power-meter-specific UI on demand and keeps it in step with the licence. Each
 * power meter selection triggers an unload, followed by a load of the loaders whose attributes
 * match the meter, if a meter is selected. After each load the loaders are disabled and hidden
 * when the product is unlicensed. A licence change enables and shows them when licensed, and
 * disables and hides them when unlicensed.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvsaLix.Extensions;
using EvsaLix.UI.Controllers;
using EvsaLix.UI.Views;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Controllers;

namespace Fenreria.UI.Client.Views.PowerMeter
{
   public class PowerMeterUIBuilder : OnDemandUIBuilder<PowerMeterUILoaderAttribute>
   {
      private readonly ILicensingController _licensingController;
      private readonly IPowerMeterController _powerMeterController;

      /// <summary>
      /// Loads the screens of each power meter as it is selected (one selection after the other),
      /// and locks or unlocks them as the licence changes.
      /// </summary>
      public PowerMeterUIBuilder(IPowerMeterController powerMeterController, ILicensingController licensingController)
      {
         _powerMeterController = powerMeterController ?? throw new System.ArgumentNullException(nameof(powerMeterController));
         _licensingController = licensingController ?? throw new System.ArgumentNullException(nameof(licensingController));
         // Concat subscribes to each load only after the previous one completes, so a quick run of
         // selections unloads and loads in order instead of overlapping.
         _powerMeterController.PowerMeterSelected
            .Select(pm => Observable.FromAsync(() => LoadUIForPowerMeter(pm)))
            .Concat()
            .Subscribe();
         _licensingController.LicenseChange.Subscribe(_ =>
         {
            // IsLicensed may return null, and then the UI is left as it is.
            bool? licensed = _licensingController.IsLicensed();
            if(licensed == true)
            {
               UnlockUI();
            }
            else if(licensed == false)
            {
               LockUI();
            }
         });
      }


      // Overrides:
      protected override bool IncludeLoader(PowerMeterUILoaderAttribute attribute)
      {
         // With no trunk, or no power meter interface in it, no loader is included.
         var powerMeter = _powerMeterController.PowerMeterTrunk?.GetInterface<IPowerMeter>(PowerMeterInterfaces.PowerMeter.ToString());
         return powerMeter != null && attribute.Matches(powerMeter);
      }


      // Helper Methods:
      private void LockUI()
      {
         // Blocks the calling thread until every loader has been disabled and hidden.
         AsyncHelper.RunSync(async () =>
            await WithEachLoader(l =>
                                 {
                                    l.Disable();
                                    l.Hide();

                                    return Task.CompletedTask;
                                 }));
      }

      private void UnlockUI()
      {
         AsyncHelper.RunSync(async () =>
                                  await WithEachLoader(l =>
                                                       {
                                                          l.Enable();
                                                          l.Show();

                                                          return Task.CompletedTask;
                                                       }));
      }

      private async Task LoadUIForPowerMeter(IPMInfo powerMeter)
      {
         // Unloading comes first, so a null selection leaves no power meter screens loaded.
         await Unload().ConfigureAwait(false);

         if(powerMeter == null)
         {
            return;
         }

         await Load().ConfigureAwait(false);
      }

      protected override void AfterLoad()
      {
         base.AfterLoad();
         {
            // Only an explicit false locks here; null leaves the loaded screens shown.
            if(_licensingController.IsLicensed() == false)
            {
               LockUI();
            }
         }
      }
   }
}
