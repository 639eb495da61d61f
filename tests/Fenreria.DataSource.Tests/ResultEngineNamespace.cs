// BPExposureCalculator (linked from 002) names this namespace but uses nothing in it. Drop this
// file, and the link, once the tests reference the BeamPeek assembly and the result engine.
namespace Fenreria.Interfaces.ResultEngine
{
}
