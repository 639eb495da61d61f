/*
 * Binds a listener to one result fetched from an IResultsProvider and turns that result's change
 * callbacks into updates on the base listener. A single ResultChangeRouter is registered on the
 * result; the constructor subscribes once to each of its streams and forwards values to the base
 * Update methods. If a stream completes without emitting, DefaultIfEmpty pushes a default value
 * instead. Enabling fetches and caches the result, registers the router and asks for a refresh;
 * disabling unregisters it and drops the cached result.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.UI.Results;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Fenreria.UI.Client.Results
{
	public sealed class ResultListener : ResultListenerBase
	{
		#region Fields

		private readonly ResultChangeRouter _resultRouter;
		private readonly IResultsProvider _resultsProvider;
		private readonly bool _displayed;

		#endregion

		#region Constructors

		public ResultListener(ResultValueIdentifier resultValueIdentifier,
							  IResultsProvider resultsProvider,
							  IResultDisplayInfoProvider2 resultDisplayInfoProvider,
							  bool displayed)
			: base(resultValueIdentifier, resultDisplayInfoProvider)
		{
			_resultsProvider = resultsProvider ?? throw new ArgumentNullException(nameof(resultsProvider));
			_displayed = displayed;

			_resultRouter = new ResultChangeRouter();

			_resultRouter.ObserveValueChanged()
						 .DefaultIfEmpty(null)
						 .Subscribe(UpdateValue)
						 .DisposeWith(this);

			_resultRouter.ObserveOValueChanged()
						 .DefaultIfEmpty(null)
						 .Subscribe(UpdateOValue)
						 .DisposeWith(this);

			_resultRouter.ObservePassFailChanged()
						 .DefaultIfEmpty(PassFail.Undefined)
						 .Subscribe(passFail =>
						 {
							 string failureMessage = null;

							 // The failure text is read from the cached result when the change
							 // arrives, and stays null if that result does not implement
							 // IResultPassFailInfo.
							 if (Result is IResultPassFailInfo passFailInfo)
								 failureMessage = passFailInfo.FailureMessage;

							 UpdatePassFail(passFail, failureMessage);
						 })
						 .DisposeWith(this);

			_resultRouter.ObserveIsoChanged()
						 .DefaultIfEmpty(Tuple.Create(false, string.Empty))
						 .Subscribe(t => 
						 {
							 UpdateIso(t.Item2, t.Item1);
						 });

			// Units start as an empty string.
			UpdateUnits(string.Empty);
		}

		#endregion

		#region Properties

		public IResult Result { get; private set; }

		#endregion

		#region Methods

		/// <summary>
		/// Pass-type results show the object value and all others show the numeric value, formatted
		/// by double.ToString in the current culture. With no result, or a null value, the text is
		/// empty.
		/// </summary>
		public override string GetFormattedValue()
		{
			if (Result == null)
				return string.Empty;

			if (Result.ResultType == ResultType.Pass)
				return OValue?.ToString() ?? string.Empty;

			var value = Value;
			if (value == null)
				return string.Empty;

			return value.Value.ToString();
		}

		#endregion

		#region Overrides of ResultListenerBase

		/// <inheritdoc />
		protected override void DisableInternal() => DestroyResult();

		/// <inheritdoc />
		protected override void EnableInternal()
		{
			// A null result registers nothing, yet the base still marks the listener enabled.
			var result = GetResult();

			if (result != null)
			{
				result.AddCallback(_resultRouter);
				// The refresh comes after the callback is added so that the current values arrive
				// through the router.
				result.EventRefresh(_resultRouter);
			}
		}

		/// <summary>
		/// Clearing Result makes the next enable ask the provider again.
		/// </summary>
		private void DestroyResult()
		{
			if (Result != null)
			{
				Result.RemoveCallback(_resultRouter);
				Result = null;
			}
		}

		/// <summary>
		/// A null from the provider is not cached, so every call asks again until a result is
		/// returned.
		/// </summary>
		private IResult GetResult() =>
			Result ?? (Result = _resultsProvider.GetResult(Identifier, _displayed));

		#endregion
	}
}
