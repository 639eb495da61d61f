/*
 * Serves as a base for listeners that hold the latest numeric value, object value, pass/fail
 * state, ISO state, units and display name of one result. Each value is republished through a
 * Subject. Subclasses call the protected Update methods, each of which sets its property before
 * emitting, so subscribers that read the property see the new value. Enable and Disable share a
 * lock and call the abstract EnableInternal and DisableInternal only when the state actually
 * changes. Every subject is disposed with the object, and disposal also disables a listener that
 * is still enabled. Failure messages have ${Result} or ${Result.Partition} placeholders expanded
 * into display names on first read.
 */
using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.UI.Results;
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;

namespace Fenreria.UI.Client.Results
{
	public abstract class ResultListenerBase : DisposableBase, IResultListener
	{
		#region Constants

		/// <summary>
		/// Value to use when there is not a valid value to display.
		/// </summary>
		protected const string NOT_AVAILABLE = "---";

		#endregion

		#region Fields

		private readonly IResultDisplayInfoProvider2 _displayInfoProvider;
		private readonly Subject<string> _displayNameObservable;
		private readonly BehaviorSubject<bool> _enableChangeSubject;
		private readonly Subject<Tuple<bool, string>> _isoObservable;
		private readonly object _gate = new object();
		private readonly Subject<object> _oValueObservable;
		private readonly Subject<PassFail> _passFailObservable;
		private readonly Subject<string> _unitsObservable;
		private readonly Subject<double?> _valueObservable;
		/// <summary>
		/// The Lazy wrapper runs the provider lookups for a failure message at most once per
		/// UpdatePassFail call, and only if FailureMessage is read.
		/// </summary>
		private Lazy<string> _failureMessage;
		private bool _includeParitionInDisplayName;
		/// <summary>
		/// Holds the display name without the aperture suffix, so the suffix can be added again or
		/// removed.
		/// </summary>
		private string _displayName;

		#endregion

		#region Constructors

		protected ResultListenerBase(ResultValueIdentifier resultValueIdentifier,
									 IResultDisplayInfoProvider2 displayInfoProvider)
		{
			_displayInfoProvider = displayInfoProvider ?? throw new ArgumentNullException(nameof(displayInfoProvider));

			Identifier = resultValueIdentifier ?? throw new ArgumentNullException(nameof(resultValueIdentifier));
			// This assignment bypasses UpdateDisplayName, so _displayName stays null until the
			// first update and the partition setter falls back to DisplayName.
			DisplayName = displayInfoProvider.GetResultDisplayName(resultValueIdentifier.ResultIdentifier.Name);

			_oValueObservable = new Subject<object>().DisposeWith(this);
			_passFailObservable = new Subject<PassFail>().DisposeWith(this);
			_valueObservable = new Subject<double?>().DisposeWith(this);
			_unitsObservable = new Subject<string>().DisposeWith(this);
			_isoObservable = new Subject<Tuple<bool,string>>().DisposeWith(this);
			_displayNameObservable = new Subject<string>().DisposeWith(this);
			// A BehaviorSubject replays the current enabled state to each new subscriber, starting
			// from false.
			_enableChangeSubject = new BehaviorSubject<bool>(false).DisposeWith(this);

			// Disposal disables the listener first, so the subclass can release its result.
			// Disable throws once IsDisposed is set, which the base sets before these disposables
			// run, so the disabling is done here without that check.
			AddDisposable(Disposable.Create(() => { lock (_gate) { if (IsEnabled) { DisableInternal(); IsEnabled = false; } } }));
			// This sets PassFail to Undefined and leaves FailureMessage null, because
			// ExpandResultVariables returns a null message unchanged.
			UpdatePassFail(PassFail.Undefined, null);
		}

		#endregion

		public object OValue { get; private set; }

		public IObservable<object> OValueChange => _oValueObservable;

		public IObservable<bool> IsEnabledChange => _enableChangeSubject;

		public bool IsEnabled { get; private set; }

		public PassFail PassFail { get; private set; }

		public IObservable<PassFail> PassFailChange => _passFailObservable;

		public string FailureMessage => _failureMessage?.Value;

		public double? Value { get; private set; }

		public IObservable<double?> ValueChange => _valueObservable;

		#region Methods

		public abstract string GetFormattedValue();

		/// <summary>
		/// The disposed check runs outside the lock. IsEnabled is set only after EnableInternal
		/// returns, so if EnableInternal throws, the listener stays disabled and no notification is
		/// sent.
		/// </summary>
		public void Enable()
		{
			if (IsDisposed)
				throw new InvalidOperationException("The listener has been disposed.");

			lock (_gate)
			{
				if (IsEnabled)
					return;

				EnableInternal();
				IsEnabled = true;
				_enableChangeSubject.OnNext(true);
			}
		}

		/// <summary>
		/// This mirrors Enable: a second call while disabled returns without calling
		/// DisableInternal or notifying.
		/// </summary>
		public void Disable()
		{
			if (IsDisposed)
				throw new InvalidOperationException("The listener has been disposed.");

			lock (_gate)
			{
				if (!IsEnabled)
					return;

				DisableInternal();
				IsEnabled = false;
				_enableChangeSubject.OnNext(false);
			}
		}

		protected abstract void DisableInternal();

		protected abstract void EnableInternal();

		#endregion

		#region Properties

		public ResultValueIdentifier Identifier { get; }

		public string DisplayName { get; private set; }

		public IObservable<string> DisplayNameChange => _displayNameObservable;

		public bool IsIso { get; private set; }

		public IObservable<Tuple<bool, string>> IsoChange => _isoObservable;

		public string IsoReference { get; private set; }

		/// <summary>
		/// For result "Temp" with statistic "Max", the name is "Temp.Max". A non-statistic
		/// identifier gives "Temp.", which Trim reduces to "Temp".
		/// </summary>
		public string Name => $"{Identifier.ResultIdentifier.Name}.{(Identifier as StatisticValueIdentifier)?.StatisticIdentifier.Name}"
								  .Trim('.');

		public string Units { get; private set; }

		public IObservable<string> UnitsChange => _unitsObservable;

		public string ApertureName => Identifier.ApertureName;

		/// <summary>
		/// Indicates if partitions should be included in the display name for this result.
		/// </summary>
		public bool IncludeParitionInDisplayName
		{
			get => _includeParitionInDisplayName;
			set
			{
				_includeParitionInDisplayName = value;
				// The name without the aperture is passed back in, so the suffix is added once or
				// taken off.
				UpdateDisplayName(_displayName ?? DisplayName);
			}
		}

		#endregion

		protected void UpdateDisplayName(string displayName)
		{
			_displayName = displayName;
			// For name "Flow" and aperture "A1", the partition setting gives "Flow A1".
			DisplayName = IncludeParitionInDisplayName ? displayName + " " + ApertureName : displayName;
			// Subscribers receive the name without the suffix, while DisplayName holds the
			// suffixed form.
			_displayNameObservable.OnNext(displayName);
		}

		protected void UpdateIso(string isoReference, bool isoEnabled)
		{
			IsIso = isoEnabled;
			IsoReference = isoReference;
			_isoObservable.OnNext(Tuple.Create(isoEnabled, isoReference));
		}

		protected void UpdateOValue(object value)
		{
			OValue = value;
			_oValueObservable.OnNext(value);
		}

		protected void UpdatePassFail(PassFail passFail, string failureMessage)
		{
			PassFail = passFail;
			// The lambda captures the raw message, and expansion waits until the first read of
			// FailureMessage.
			_failureMessage = new Lazy<string>(() => ExpandResultVariables(failureMessage));
			_passFailObservable.OnNext(passFail);
		}

		protected string ExpandResultVariables(string message)
		{
			if (string.IsNullOrWhiteSpace(message))
				return message;

			// For "${Temp.P1} high", group 1 is "Temp" and group 3 is "P1", so the text becomes
			// the result's display name, a space and the partition's display name. For "${Temp}",
			// group 3 is empty and only the result's display name is used.
			return ExpansionMatch.Replace(message, match =>
			{
				if (match.Groups.Count < 2)
					return null;

				string resultName = match.Groups[1].Value;

				if (string.IsNullOrWhiteSpace(resultName))
					return null;

				string resultDisplayName = _displayInfoProvider.GetResultDisplayName(resultName);

				if (match.Groups.Count < 4)
					return resultDisplayName;

				string partitionName = match.Groups[3].Value;

				if (string.IsNullOrWhiteSpace(partitionName))
					return resultDisplayName;

				string partitionDisplayName = _displayInfoProvider.GetPartitionDisplayName(partitionName);

				return resultDisplayName + " " + partitionDisplayName;
			});
		}

		protected void UpdateUnits(string units)
		{
			Units = units;
			_unitsObservable.OnNext(units);
		}

		protected virtual void UpdateValue(double? value)
		{
			Value = value;
			_valueObservable.OnNext(value);
		}

		#region Statics

		/// <summary>
		/// Group 1 is the result name, group 2 wraps the optional dot and partition, and group 3 is
		/// the partition name.
		/// </summary>
		private static readonly Regex ExpansionMatch = new Regex(@"\${(\w+)(\.(\w+))?}", RegexOptions.IgnoreCase);

		#endregion
	}
}
