/*
 * Resolves the cursor interface for a named partition from the result engine. It uses the same
 * name-to-partition-to-key lookup as the aperture provider, but throws instead of returning null
 * when a step fails.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    public class CursorProvider : ICursorProvider
    {
        private readonly IPartitionsController _partitionController;
        private readonly ISupportGetInterfaceX _resultEngine;

        public CursorProvider(
            ITrunkFactory trunkFactory,
            IPartitionsController partitionController)
        {
            _resultEngine = trunkFactory.GetSupportInterface(CoreLogicType.ResultEngine);
            _partitionController = partitionController;
        }

        #region Implementation of ICursorProvider

        public ICursor GetCursor(string partitionName = null)
        {
            // A null name means the "Full Frame" partition.
            var fullName = partitionName ?? "Full Frame";

            var partition = _partitionController.GetPartitionByName(fullName);
            if(partition == null)
            {
                // An unknown partition name throws ArgumentException.
                throw new System.ArgumentException("A partition with the name " + partitionName + " was not available");
            }

            var enumValue = ResultEngineInterfaces.Cursor.ToString();
            // For a partition with Id 4 the key is "Cursor.4".
            var cursor = _resultEngine.GetInterface<ICursor>($"{enumValue}.{partition.Id}");

            // A null interface from the result engine throws InvalidOperationException, so callers
            // never receive null.
            if(cursor is null)
            {
                throw new System.InvalidOperationException("The cursor could not be retrieved");
            }

            return cursor;
        }
        #endregion
    }
}
