/*
 * Keeps one ProfileSeriesLightningChartVisualUpdater for each ProfileSeries and keeps the chart
 * range fitted to the combined bounds of all series. Updaters live in a DynamicData SourceCache
 * keyed by their series. Adding or removing an entry rebuilds a merged subscription to every live
 * series' ValuesChanged and recomputes the range. Replacing or removing an entry disposes the
 * updater that left the cache. FindBoundsOfData supplies the combined bounds, and Dispose drops
 * the merged subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using Arction.Wpf.Charting;
using EvsaLix.Extensions;
using EvsaLix.UI.Charts;

namespace EvsaLix.UI.ProfileDisplay
{
    internal sealed class ProfileDisplayLightningChartVisualUpdater : SeriesLightningChartVisualUpdater
    {
        private readonly SourceCache<ProfileSeriesLightningChartVisualUpdater, ProfileSeries> _profilesCache;

        private IDisposable _valueObservable;

        public ProfileDisplayLightningChartVisualUpdater(LightningChart chart)
            : base(chart)
        {
            // Keyed by the series, so adding a second updater for the same series replaces the
            // first instead of creating a duplicate.
            _profilesCache = new SourceCache<ProfileSeriesLightningChartVisualUpdater, ProfileSeries>(u => u.ProfileSeries)
                .DisposeWith(this);

            _profilesCache.Connect()
                .OnItemAdded((i) =>
                {
                    BuildUpdateObservable(_profilesCache.Keys);
                    SetChartRange();
                })
                .OnItemUpdated((current, previous) =>
                {
                    // AddOrUpdate on an existing key replaces the old updater, which is disposed
                    // here; re-adding the same instance is skipped so the live updater is not
                    // disposed.
                    if (!ReferenceEquals(current, previous))
                        previous.Dispose();
                })
                .OnItemRemoved(i =>
                {
                    BuildUpdateObservable(_profilesCache.Keys);
                    SetChartRange();
                    // The removed updater is disposed only after the subscription and range have
                    // been rebuilt without its series.
                    i.Dispose();
                })
                .Subscribe()
                .DisposeWith(this);
        }

        public void AddProfile(ProfileSeries profile)
        {
            // The updater is built inside UseChart, which passes in the chart to draw on.
            var updater = UseChart(chart => new ProfileSeriesLightningChartVisualUpdater(chart, profile));
            _profilesCache.AddOrUpdate(updater);
        }

        public void RemoveProfile(ProfileSeries profile)
        {
            _profilesCache.RemoveKey(profile);
        }

        protected override ChartBounds FindBoundsOfData()
        {
            double? minX = null, maxX = null, minY = null, maxY = null;

            // The first series seeds each bound, even with null. A later series overrides a bound
            // only when its value is non-null and further out, or when the bound is still null.
            // Example: positions 2 to 10 and then -1 to 5 give minX -1 and maxX 10.
            _profilesCache.Keys.ToList().ForEach(profile =>
            {
                if (minX is null)
                    minX = profile.MinPosition;
                else if (profile.MinPosition is double p && p < minX)
                    minX = profile.MinPosition;

                if (maxX is null)
                    maxX = profile.MaxPosition;
                else if (profile.MaxPosition is double p1 && p1 > maxX)
                    maxX = profile.MaxPosition;

                if (minY is null)
                    minY = profile.MinIntensity;
                else if (profile.MinIntensity is double p2 && p2 < minY)
                    minY = profile.MinIntensity;

                if (maxY is null)
                    maxY = profile.MaxIntensity;
                else if (profile.MaxIntensity is double p3 && p3 > maxY)
                    maxY = profile.MaxIntensity;
            });

            // Returns null when there are no series, any bound is still missing, or a maximum is
            // below its minimum.
            return minX is null || maxX is null || maxX < minX || minY is null || maxY is null || maxY < minY
                ? null
                : new ChartBounds(minX.Value, maxX.Value, minY.Value, maxY.Value);
        }

        private void BuildUpdateObservable(IEnumerable<ProfileSeries> series)
        {
            // The old merged subscription is dropped first, so at most one is active at a time.
            _valueObservable?.Dispose();
            _valueObservable = null;

            // Disposed series are skipped. If none remain, _valueObservable stays null and value
            // changes no longer trigger rescaling. Each emission queues SetChartRange through
            // Invoker without awaiting it.
            var validSeries = series
                .Where(p => !p.IsDisposed)
                .ToList();

            if (validSeries.Count > 0)
            {
                // Merge emits whenever any series raises ValuesChanged. StartWith
                // triggers one rescale right away.
                _valueObservable = validSeries.Select(s => s.ValuesChanged)
                    .Merge()
                    .Select(_ => Unit.Default)
                    .StartWith(Unit.Default)
                    .Subscribe(_ => Invoker.InvokeAsync(SetChartRange).Forget());
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the merged subscription needs explicit disposal here; the cache and its
                // pipeline were registered with DisposeWith.
                _valueObservable?.Dispose();
                _valueObservable = null;
            }

            base.Dispose(disposing);
        }
    }
}
