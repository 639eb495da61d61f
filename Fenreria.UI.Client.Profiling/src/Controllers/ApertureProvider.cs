/*
 * Resolves the auto and manual aperture interfaces that belong to a named partition. Each getter
 * first looks the partition up by name through the partitions controller. It then asks the result
 * engine for an interface whose key is the enum member name and the partition Id joined by a dot.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    public class ApertureProvider : IApertureProvider
    {
        private readonly IPartitionsController _partitionController;
        private readonly ISupportGetInterfaceX _resultEngine;

        public ApertureProvider(
            ITrunkFactory trunkFactory,
            IPartitionsController partitionController)
        {
            // The result engine handle is fetched once here and reused by both getters.
            _resultEngine = trunkFactory.GetSupportInterface(CoreLogicType.ResultEngine);
            _partitionController = partitionController;
        }

        #region Implementation of IApertureProvider

        public IAutoAperture GetAutoAperture(string partitionName = null)
        {
            // A null name falls back to the "Full Frame" partition; an unknown name makes the
            // getter return null rather than throw.
            var fullName = partitionName ?? "Full Frame";

            var partition = _partitionController.GetPartitionByName(fullName);
            if(partition == null)
            {
                return null;
            }
            var enumValue = ResultEngineInterfaces.AutoAperture.ToString();
            // For a partition with Id 2 the key is "AutoAperture.2", since an enum's ToString
            // yields its member name.
            return _resultEngine.GetInterface<IAutoAperture>($"{enumValue}.{partition.Id}");
        }

        public IManualAperture GetManualAperture(string partitionName = null)
        {
            var fullName = partitionName ?? "Full Frame";

            var partition = _partitionController.GetPartitionByName(fullName);
            if(partition == null)
            {
                return null;
            }

            var enumValue = ResultEngineInterfaces.ManualAperture.ToString();
            // Same lookup as the auto getter, keyed for example "ManualAperture.2".
            return _resultEngine.GetInterface<IManualAperture>($"{enumValue}.{partition.Id}");
        }
        #endregion
    }
}
