/*
 * Extends the result display provider with lookups of raw and translated results by identifier, a
 * list of all result definitions, and named translators of a requested type.
 */
using EvsaLix.UI.Results;
using System.Collections.Generic;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.UI.Client.Results
{
    public interface IResultsProvider : IResultDisplayProvider
    {
        /// <summary>
        /// The flag tells whether the result is one being displayed.
        /// </summary>
        IResult GetResult(ResultValueIdentifier resultIdentifier, bool displayed);

        IReadOnlyList<ResultDefinition> GetAllResultInfo();

        ITranslatedResult GetTranslatedResult(ResultValueIdentifier resultIdentifier, bool displayed);

        T GetTranslator<T>(string name) where T : class, IResultValueTranslator;
    }
}
