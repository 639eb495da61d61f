// BPExposureCalculator names this namespace but uses nothing in it; the result engine fills it.
namespace Fenreria.Interfaces.ResultEngine
{
}
