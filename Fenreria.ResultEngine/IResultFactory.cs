using System.Collections.Generic;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// Creates a fresh set of the calculations the running application uses, configured for it.
    /// </summary>
    public interface IResultFactory
    {
        IList<Calculation> CreateCalculations();
    }
}
