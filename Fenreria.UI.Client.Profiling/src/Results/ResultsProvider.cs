/*
 * Serves as the program's results source. It looks up display names and descriptions through the
 * name enumerator and the partition manager, and hands out listeners that get this same instance
 * back. It also fetches results from the result engine, or translated results from the translator,
 * by an interface string built from the identifier. Statistic identifiers are checked against
 * their base result first. The constructor connects a processing-change router to the process
 * monitor to expose calculation start and finish streams, and disposal detaches that router.
 */
using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;

namespace Fenreria.UI.Client.Results
{
	/// <inheritdoc cref="IResultDisplayProvider" />
	public sealed class ResultsProvider : DisposableBase, IResultsProvider, IResultDisplayInfoProvider2
	{
		#region Constructors

		public ResultsProvider(IResultTranslator resultTranslator,
							   IEnumerateResultNames resultFactory,
							   IPartitionManager partitionManager,
							   IMonitorProcesses processorMonitor)
		{
			_resultTranslator = resultTranslator ?? throw new ArgumentNullException(nameof(resultTranslator));
			_resultFactory = resultFactory ?? throw new ArgumentNullException(nameof(resultFactory));
			// This will cause the result engine to begin.
			_resultEngine = _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.ResultEngine.ToString()) as ISupportGetInterfaceX;
			// Both the partition manager and the monitor are checked after the translator has
			// already been asked for the result engine.
			_partitionManager = partitionManager ?? throw new ArgumentNullException(nameof(partitionManager));
			_processorMonitor = processorMonitor ?? throw new ArgumentNullException(nameof(processorMonitor));

			// Must run in the constructor so that ResultsCalculating and ResultsCalculated are set
			// before any caller subscribes.
			SetupProcessorMonitor();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Builds group info from the group name and its display name, which both come from the
		/// name enumerator.
		/// </summary>
		public ResultGroupDisplayInfo GetGroupDisplayInfo(string group)
		{
			if (group == null)
				throw new ArgumentNullException(nameof(group));

			return new ResultGroupDisplayInfo(group, GetGroupDisplayName(group));
		}

		/// <inheritdoc />
		public ResultDisplayInfo GetResultDisplayInfo(ResultDefinition result) => new ResultDisplayInfo(result,
																										GetResultDisplayName(result.Identifier.Name),
																										GetResultDescription(result.Identifier.Name));

		public string GetGroupDisplayName(string groupName) => _resultFactory.GetDisplayName(groupName);

		/// <summary>
		/// The argument may be a name or an id. It is resolved to a partition first and then named
		/// by the manager, so both forms give the same text.
		/// </summary>
		public string GetPartitionDisplayName(string partitionNameOrId) => _partitionManager.NameOf(_partitionManager.GetPartition(partitionNameOrId));

		public string GetResultDescription(string resultName) => _resultFactory.GetDescription(resultName);

		public string GetResultDisplayName(string resultName) => _resultFactory.GetDisplayName(resultName);

		/// <summary>
		/// Both streams are assigned once, in SetupProcessorMonitor during construction.
		/// </summary>
		public IObservable<Unit> ResultsCalculating { get; private set; }

		public IObservable<Unit> ResultsCalculated { get; private set; }

		/// <inheritdoc />
		public IResultListener GetListener(ResultValueIdentifier resultValueIdentifier, bool displayed) =>
			new ResultListener(resultValueIdentifier, this, this, displayed);

		/// <inheritdoc />
		public IResult GetResult(ResultValueIdentifier resultValueIdentifier, bool displayed)
		{
			// A statistic is offered only when its base result, fetched without the statistic
			// part, exists and supports statistics. Otherwise the result is null.
			if (resultValueIdentifier is StatisticValueIdentifier)
			{
				// The rebuilt identifier is a plain ResultValueIdentifier, so this recursive call
				// skips the statistic branch and goes only one level deep. It uses the same
				// aperture and displayed flag as the statistic it checks.
				var result = GetResult(new ResultValueIdentifier(resultValueIdentifier.ResultIdentifier,
																 resultValueIdentifier.ApertureName),
									   displayed);

				if (result == null || !result.StatisticsSupported)
					return null;
			}

			// Both the partition manager and the displayed flag shape the string, so the same
			// identifier can resolve to different engine interfaces.
			var resultString = resultValueIdentifier.GetInterfaceString(_partitionManager, displayed);

			return _resultEngine.GetInterface<IResult>(resultString);
		}

		/// <summary>
		/// Flattens every group's results into one list in group order. A result appears once for
		/// each group that returns it.
		/// </summary>
		public IReadOnlyList<ResultDefinition> GetAllResultInfo() =>
			_resultFactory.EnumerateGroups.SelectMany(g => _resultFactory.EnumerateResultsInGroup(g))
						  .ToList();

		public ITranslatedResultListener GetTranslatedListener(ResultValueIdentifier resultValueIdentifier, bool displayed) =>
			new TranslatedResultListener(resultValueIdentifier, this, this, displayed);

		/// <summary>
		/// Same statistic gate as GetResult, but it is applied through the translator rather than
		/// the result engine.
		/// </summary>
		public ITranslatedResult GetTranslatedResult(ResultValueIdentifier resultValueIdentifier, bool displayed)
		{
			if (resultValueIdentifier is StatisticValueIdentifier)
			{
				// Checking the base result through the translator means StatisticsSupported is
				// read from the wrapped Result of a translated result.
				var result = GetTranslatedResult(new ResultValueIdentifier(resultValueIdentifier.ResultIdentifier,
																		   resultValueIdentifier.ApertureName),
												 displayed);

				if (result == null || !result.Result.StatisticsSupported)
					return null;
			}

			var resultString = resultValueIdentifier.GetInterfaceString(_partitionManager, displayed);

			return _resultTranslator.GetInterface<ITranslatedResult>(resultString);
		}

		/// <summary>
		/// The name goes straight to the translator, so any translator type can be fetched when it
		/// is named.
		/// </summary>
		public T GetTranslator<T>(string name)
			where T : class, IResultValueTranslator
		{
			// A given name takes priority over the type-based default lookup.
			if (name != null)
				return _resultTranslator.GetInterface<T>(name);

			// The type comparisons are exact, so an interface derived from one of these five falls
			// through to the exception.
			var type = typeof(T);

			if (type == typeof(ILengthTranslator))
				return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.LengthTranslator.ToString()) as T;

			if (type == typeof(IDistanceTranslator))
				return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.DistanceTranslator.ToString()) as T;

			if (type == typeof(IAngleTranslator))
				return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.AngleTranslator.ToString()) as T;

			if (type == typeof(IXCoordTranslator))
				return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.XCoordTranslator.ToString()) as T;

			if (type == typeof(IYCoordTranslator))
				return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.YCoordTranslator.ToString()) as T;

			// Any other translator type with no name is rejected. The message string is passed as
			// the parameter name.
			throw new ArgumentOutOfRangeException("The specified translator type is not available.");
		}

		private void SetupProcessorMonitor()
		{
			// The router feeds both observables. Its streams are read before the router is
			// registered, so the properties are set before any callback can arrive.
			var processingChangeRouter = new ResultProcessingChangeRouter();

			ResultsCalculating = processingChangeRouter.ObserveProcessingStart();
			ResultsCalculated = processingChangeRouter.ObserveProcessingFinish();

			// The monitor calls back into the router on processing start and finish, and the
			// router republishes each call on the matching stream.
			_processorMonitor.AddCallback(processingChangeRouter);
			// The callback registered on the process monitor is removed when this provider is
			// disposed.
			Disposable.Create(() => _processorMonitor.RemoveCallback(processingChangeRouter))
					  .DisposeWith(this);
		}

		#endregion

		#region Fields

		private readonly IPartitionManager _partitionManager;
		private readonly IMonitorProcesses _processorMonitor;
		/// <summary>
		/// The engine and the translator are typed ISupportGetInterfaceX, and both resolve objects
		/// by string name.
		/// </summary>
		private readonly ISupportGetInterfaceX _resultEngine;
		private readonly IEnumerateResultNames _resultFactory;
		private readonly ISupportGetInterfaceX _resultTranslator;

		#endregion
	}
}
