using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EvsaLix.Results;
using EvsaLix.Results.Apertures;

namespace EvsaLix.UI.Results
{
    /// <summary>
    /// Which results, apertures and statistics are switched on. The apertures and statistics to
    /// choose from are fixed when the listing is made; every aperture starts on, every statistic
    /// and result off. Each change is told once through the matching Enabled/Disabled stream, and
    /// an Enabled stream first gives a new subscriber everything already on. Safe to use from any
    /// thread: changes are made and told one at a time, in order.
    /// </summary>
    public sealed class FilteredResultsListing
    {
        private readonly object _gate = new object();

        private readonly Subject<ResultIdentifier> _resultEnabled = new Subject<ResultIdentifier>();
        private readonly Subject<ResultIdentifier> _resultDisabled = new Subject<ResultIdentifier>();
        private readonly Subject<ApertureName> _apertureEnabled = new Subject<ApertureName>();
        private readonly Subject<ApertureName> _apertureDisabled = new Subject<ApertureName>();
        private readonly Subject<StatisticIdentifier> _statisticEnabled = new Subject<StatisticIdentifier>();
        private readonly Subject<StatisticIdentifier> _statisticDisabled = new Subject<StatisticIdentifier>();

        // Replaced, never changed, so readers can use them without the lock.
        private HashSet<ResultIdentifier> _enabledResults = new HashSet<ResultIdentifier>();
        private HashSet<ApertureName> _enabledApertures;
        private HashSet<StatisticIdentifier> _enabledStatistics = new HashSet<StatisticIdentifier>();

        public FilteredResultsListing(IEnumerable<ApertureName> availableApertures, IEnumerable<StatisticIdentifier> availableStatistics)
        {
            AvailableApertures = (availableApertures ?? throw new ArgumentNullException(nameof(availableApertures))).Distinct().ToList();
            AvailableStatistics = (availableStatistics ?? throw new ArgumentNullException(nameof(availableStatistics))).Distinct().ToList();
            _enabledApertures = new HashSet<ApertureName>(AvailableApertures);

            ResultEnabled = WithCurrent(_resultEnabled, () => EnabledResults);
            ApertureEnabled = WithCurrent(_apertureEnabled, () => EnabledApertures);
            StatisticEnabled = WithCurrent(_statisticEnabled, () => EnabledStatistics);
        }

        public IObservable<ResultIdentifier> ResultEnabled { get; }

        public IObservable<ResultIdentifier> ResultDisabled => _resultDisabled;

        public IObservable<ApertureName> ApertureEnabled { get; }

        public IObservable<ApertureName> ApertureDisabled => _apertureDisabled;

        public IObservable<StatisticIdentifier> StatisticEnabled { get; }

        public IObservable<StatisticIdentifier> StatisticDisabled => _statisticDisabled;

        public IReadOnlyCollection<ResultIdentifier> EnabledResults => Volatile.Read(ref _enabledResults);

        public IReadOnlyList<ApertureName> AvailableApertures { get; }

        public IReadOnlyCollection<ApertureName> EnabledApertures => Volatile.Read(ref _enabledApertures);

        public IReadOnlyList<StatisticIdentifier> AvailableStatistics { get; }

        public IReadOnlyCollection<StatisticIdentifier> EnabledStatistics => Volatile.Read(ref _enabledStatistics);

        public void EnableResult(ResultIdentifier resultIdentifier)
        {
            Change(ref _enabledResults, resultIdentifier, true, _resultEnabled);
        }

        public void DisableResult(ResultIdentifier resultIdentifier)
        {
            Change(ref _enabledResults, resultIdentifier, false, _resultDisabled);
        }

        /// <summary>
        /// An aperture that is not available is ignored.
        /// </summary>
        public void EnableAperture(ApertureName apertureName)
        {
            if (AvailableApertures.Contains(apertureName))
            {
                Change(ref _enabledApertures, apertureName, true, _apertureEnabled);
            }
        }

        public void DisableAperture(ApertureName apertureName)
        {
            Change(ref _enabledApertures, apertureName, false, _apertureDisabled);
        }

        /// <summary>
        /// A statistic that is not available is ignored.
        /// </summary>
        public void EnableStatistic(StatisticIdentifier statisticIdentifier)
        {
            if (AvailableStatistics.Contains(statisticIdentifier))
            {
                Change(ref _enabledStatistics, statisticIdentifier, true, _statisticEnabled);
            }
        }

        public void DisableStatistic(StatisticIdentifier statisticIdentifier)
        {
            Change(ref _enabledStatistics, statisticIdentifier, false, _statisticDisabled);
        }

        /// <summary>
        /// Adds or removes the item and tells the change, under the lock, so that listeners hear
        /// the changes in the order they were made. Nothing is told when nothing changes.
        /// </summary>
        private void Change<T>(ref HashSet<T> enabled, T item, bool enable, Subject<T> changed)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            lock (_gate)
            {
                if (enabled.Contains(item) == enable)
                {
                    return;
                }

                var next = new HashSet<T>(enabled);
                if (enable)
                {
                    next.Add(item);
                }
                else
                {
                    next.Remove(item);
                }

                Volatile.Write(ref enabled, next);
                changed.OnNext(item);
            }
        }

        /// <summary>
        /// The changes, preceded by the items already enabled when a subscriber joins; taken under
        /// the lock so that no change falls between the two.
        /// </summary>
        private IObservable<T> WithCurrent<T>(Subject<T> changes, Func<IEnumerable<T>> current)
        {
            return Observable.Create<T>(observer =>
            {
                lock (_gate)
                {
                    foreach (var item in current())
                    {
                        observer.OnNext(item);
                    }

                    return changes.Subscribe(observer);
                }
            });
        }
    }
}
