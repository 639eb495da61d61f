using Fenreria.Interfaces.Logger;
using Fenreria.ResultEngine;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Profiler
{
    /// <summary>
    /// The logger's trunk: one logger of the data source's frames and the engine's results, which
    /// is also its subscription and its partition logger (LoggerInterfaces keys).
    /// </summary>
    public class LoggerCoreLogicTrunk : CoreLogicTrunk
    {
        public LoggerCoreLogicTrunk(ISupportGetInterfaceX dsTrunk, ResultEngineCLT engine)
        {
            var logger = new Logger(dsTrunk, engine);
            AddInterfaceX(LoggerInterfaces.LoggerTrunk.ToString(), logger);
            AddInterfaceX(LoggerInterfaces.IPipeLoggerSubscriptionTrunkLabel.ToString(), logger);
            AddInterfaceX(LoggerInterfaces.IPartitionLoggerTrunkLabel.ToString(), logger);
        }
    }
}
