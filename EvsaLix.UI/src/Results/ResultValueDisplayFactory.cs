/*
 * Builds the view model for one result: it fetches display info for the result's identifier and
 * aperture asynchronously, then picks a display type from the definition's ResultType. Date-time
 * and object results get their own display types; all other types become numeric displays with a
 * translator for that type.
 */
using System.Threading.Tasks;
using ReactiveUI;
using EvsaLix.Results;
using EvsaLix.Results.Translation;

namespace EvsaLix.UI.Results {
    public sealed class ResultValueDisplayFactory {
        private readonly ResultDisplayCollection _collection;
        private readonly IResultDisplayInfoProvider _resultDisplayInfoProvider;
        private readonly ITranslationProvider _translationProvider;

        public ResultValueDisplayFactory(ResultDisplayCollection collection, ITranslationProvider translationProvider, IResultDisplayInfoProvider resultDisplayInfoProvider) {
            _collection = collection ?? throw new System.ArgumentNullException(nameof(collection));
            _translationProvider = translationProvider ?? throw new System.ArgumentNullException(nameof(translationProvider));
            _resultDisplayInfoProvider = resultDisplayInfoProvider ?? throw new System.ArgumentNullException(nameof(resultDisplayInfoProvider));
        }

        public async ValueTask<ResultValueDisplay> GetDisplayForResult(ResultDefinition resultDefinition, ResultValueIdentifier resultValueIdentifier) {
            // ConfigureAwait(false) lets the code after the await, including creating the display,
            // continue on a thread-pool thread instead of the caller's context.
            var resultDisplayInfo = await _resultDisplayInfoProvider
                                          .GetResultDisplayInfo(resultValueIdentifier.ResultIdentifier,
                                                                resultValueIdentifier.ApertureName)
                                          .ConfigureAwait(false);

            ResultValueDisplay display;
            switch (resultDefinition.ResultType) {
                case ResultType.DateTime:
                    display = new DateTimeResultValueDisplay(_collection, resultDisplayInfo, resultValueIdentifier);
                    break;

                case ResultType.Object:
                    display = new ObjectResultValueDisplay(_collection, resultDisplayInfo, resultValueIdentifier);
                    break;

                // Every ResultType other than DateTime and Object lands here, and the translation
                // provider is asked for a translator matching that type.
                default:
                    display = new NumericResultValueDisplay(_collection, resultDisplayInfo, resultValueIdentifier, _translationProvider.GetTranslator(resultDefinition.ResultType));
                    break;
            }

            return display;
        }
    }
}
