/*
 * Looks up, per core logic type, its trunk plus its ISupportGetInterfaceX and ISupportServerChange
 * support objects.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    public interface ITrunkFactory
    {
        ICoreLogicTrunk GetTrunk(CoreLogicType coreLogicType);

        ISupportGetInterfaceX GetSupportInterface(CoreLogicType coreLogicType);

        ISupportServerChange GetSupportServer(CoreLogicType coreLogicType);
    }
}
