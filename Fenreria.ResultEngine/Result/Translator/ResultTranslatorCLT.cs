using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.Translator
{
    /// <summary>
    /// The result translator's trunk over a result engine, which it holds under RESULT_ENGINE.
    /// </summary>
    public class ResultTranslatorCLT : CoreLogicTrunk
    {
        public ResultTranslatorCLT(ISupportInterfaceX resultEngine)
        {
            AddInterfaceX("RESULT_ENGINE", resultEngine);
        }
    }
}
