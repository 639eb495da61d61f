/*
 * Builds dot-separated string keys for result and statistic values: a category prefix, the result
 * name, for statistics the statistic name, then the aperture, and an optional displayed suffix.
 * The key methods use the aperture name as it is, while the interface string methods swap it for
 * the identifier the partition manager maps it to. Each base-type method checks at run time for a
 * statistic identifier and forwards to the statistic overload, because an extension call resolves
 * on the static type only.
 */
using System.Text;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;


namespace Fenreria.UI.Client
{
   public static class ResultDescriptorExtensions
   {
      public static string GetKey(this ResultValueIdentifier resultValueIdentifier, bool displayed)
      {
         StringBuilder sb = new StringBuilder();

         // Example: a result named Power on aperture A, with displayed true, gives the
         // ResultCurrentValue prefix, then .Power.A, then the Displayed suffix.
         if(resultValueIdentifier is StatisticValueIdentifier statisticValueIdentifier)
         {
            return statisticValueIdentifier.GetKey(displayed);
         }

         sb.Append(ResultTranslatorInterfaces.ResultCurrentValue);
         sb.AppendFormat(".{0}", resultValueIdentifier.ResultIdentifier.Name);
         sb.AppendFormat(".{0}", resultValueIdentifier.ApertureName.Value);

         if(displayed)
         {
            sb.AppendFormat(".{0}", ResultTranslatorProperties.Displayed);
         }

         return sb.ToString();
      }


      /// <summary>
      /// Adds the statistic name between the result and the aperture, for example the
      /// StatisticValue prefix, then .Power.Max.A when not displayed.
      /// </summary>
      public static string GetKey(this StatisticValueIdentifier statisticValueIdentifier, bool displayed)
      {
         StringBuilder sb = new StringBuilder();

         sb.Append(ResultTranslatorInterfaces.StatisticValue);
         sb.AppendFormat(".{0}", statisticValueIdentifier.ResultIdentifier.Name);
         sb.AppendFormat(".{0}", statisticValueIdentifier.StatisticIdentifier.Name);
         sb.AppendFormat(".{0}", statisticValueIdentifier.ApertureName.Value);

         if(displayed)
         {
            sb.AppendFormat(".{0}", ResultTranslatorProperties.Displayed);
         }

         return sb.ToString();
      }

      public static string GetInterfaceString(this ResultValueIdentifier resultValueIdentifier, IPartitionManager partitionManager, bool displayed)
      {
         StringBuilder sb = new StringBuilder();

         if(resultValueIdentifier is StatisticValueIdentifier statisticValueIdentifier)
         {
            return statisticValueIdentifier.GetInterfaceString(partitionManager, displayed);
         }

         sb.Append(ResultTranslatorInterfaces.ResultCurrentValue);
         sb.AppendFormat(".{0}", resultValueIdentifier.ResultIdentifier.Name);
         // The aperture part is whatever NameToID returns, formatted through ToString; the rest of
         // the string is built as in GetKey.
         var apertureId = partitionManager.NameToID(resultValueIdentifier.ApertureName.Value);
         sb.AppendFormat(".{0}", apertureId);

         if(displayed)
         {
            sb.AppendFormat(".{0}", ResultTranslatorProperties.Displayed);
         }

         return sb.ToString();
      }

      public static string GetInterfaceString(this StatisticValueIdentifier statisticValueIdentifier, IPartitionManager partitionManager, bool displayed)
      {
         StringBuilder sb = new StringBuilder();

         sb.Append(ResultTranslatorInterfaces.StatisticValue);
         sb.AppendFormat(".{0}", statisticValueIdentifier.ResultIdentifier.Name);
         sb.AppendFormat(".{0}", statisticValueIdentifier.StatisticIdentifier.Name);
         var apertureId = partitionManager.NameToID(statisticValueIdentifier.ApertureName.Value);
         sb.AppendFormat(".{0}", apertureId);

         if(displayed)
         {
            sb.AppendFormat(".{0}", ResultTranslatorProperties.Displayed);
         }

         return sb.ToString();
      }

   }
}
