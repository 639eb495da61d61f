using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// The result translator's trunk: the result engine it translates (ResultTranslatorInterfaces
    /// keys) and its translators.
    /// </summary>
    public interface IResultTranslator : ISupportGetInterfaceX
    {
    }
}
