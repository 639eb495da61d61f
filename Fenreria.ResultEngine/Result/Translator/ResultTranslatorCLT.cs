using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.Translator
{
    /// <summary>
    /// The result translator's trunk over a result engine, which it holds under RESULT_ENGINE.
    /// Keys may use any spelling of a <see cref="ResultTranslatorInterfaces"/> member.
    /// </summary>
    public class ResultTranslatorCLT : CoreLogicTrunk, IResultTranslator
    {
        public ResultTranslatorCLT(ISupportInterfaceX resultEngine)
        {
            AddInterfaceX("RESULT_ENGINE", resultEngine);
        }

        public override object GetInterfaceX(string interfaceX)
        {
            return base.GetInterfaceX(InterfaceKeys.Canonical<ResultTranslatorInterfaces>(interfaceX));
        }

        public override void AddInterfaceX(string interfaceX, object o)
        {
            base.AddInterfaceX(InterfaceKeys.Canonical<ResultTranslatorInterfaces>(interfaceX), o);
        }
    }
}
