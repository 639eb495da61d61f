/*
 * Decorates an IResultsProvider so that only the list of result definitions is filtered,
 * transformed and sorted. Every other member forwards directly to the wrapped provider, so a
 * filtered-out result can still be fetched by its identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using EvsaLix.Results;
using Fenreria.UI.Client.Results;
using EvsaLix.UI.Results;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.UI.Client.Controllers
{
    public class FilteringResultsProvider : IResultsProvider, IResultDisplayProvider
    {
        private readonly IResultFilter _filter;
        private readonly IResultsProvider _provider;

        public FilteringResultsProvider(IResultsProvider provider, IResultFilter filter)
        {
            this._provider = provider ?? throw new ArgumentNullException(nameof(provider));
            this._filter = filter ?? throw new ArgumentNullException(nameof(filter));
        }

        public IObservable<Unit> ResultsCalculated { get { return _provider.ResultsCalculated; } }

        public IResultListener GetListener(ResultValueIdentifier ResultValueIdentifier, Boolean displayed) => _provider.GetListener(ResultValueIdentifier, displayed);

        public IResult GetResult(ResultValueIdentifier ResultValueIdentifier, Boolean displayed) => _provider.GetResult(ResultValueIdentifier, displayed);

        /// <summary>
        /// Drops each definition for which FilterResult returns true, transforms each remaining
        /// one, then returns SortResults over the materialized list. For inputs A, B and C with B
        /// filtered out, only the transformed A and C reach the sort.
        /// </summary>
        public IReadOnlyList<ResultDefinition> GetAllResultInfo() => _filter.SortResults(_provider.GetAllResultInfo().Where(r => !_filter.FilterResult(r)).Select(r => _filter.TransformResult(r)).ToList());

        public ITranslatedResultListener GetTranslatedListener(ResultValueIdentifier ResultValueIdentifier, Boolean displayed) => _provider.GetTranslatedListener(ResultValueIdentifier, displayed);

        public ITranslatedResult GetTranslatedResult(ResultValueIdentifier ResultValueIdentifier, Boolean displayed) => _provider.GetTranslatedResult(ResultValueIdentifier, displayed);

        public T GetTranslator<T>(string name) where T : class, IResultValueTranslator => _provider.GetTranslator<T>(name);
    }
}
