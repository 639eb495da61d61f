/*
 * A view model for choosing which result apertures are enabled. Each aperture gets a toggle whose
 * command runs on a background task and enables or disables that aperture on a
 * FilteredResultsListing. A toggle-all action enables every available aperture unless all are
 * already enabled, in which case it disables them all.
 */
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Results;
using EvsaLix.Results.Apertures;
using EvsaLix.UI.ViewModels;
using DynamicData;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

#nullable enable

namespace EvsaLix.UI.Results
{
    public sealed class ResultApertureSelectionViewModel : ViewModelBase
    {
        public class ApertureToggleViewModel : ViewModelBase
        {
            private bool _isEnabled;
            public ApertureToggleViewModel(ApertureDisplayInfo displayInfo, FilteredResultsListing resultsListing)
            {
                DisplayInfo = displayInfo;
                // The command lambda captures the listing, and the toggle keeps no other reference
                // to it.
                ToggleCommand = ReactiveCommand.CreateFromTask(() => ToggleAperture(resultsListing));
            }
            public ApertureDisplayInfo DisplayInfo { get; }
            public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ToggleCommand { get; }
            public bool IsEnabled
            {
                get => _isEnabled;
                // The setter is internal, and the toggle command below does not assign it.
                internal set => UpdateProperty(ref _isEnabled, value);
            }

            private Task ToggleAperture(FilteredResultsListing resultsListing)
            {
                return Task.Run(() =>
                {
                    // An enabled toggle sends a disable request and a disabled one sends an enable
                    // request, both by aperture name.
                    if (IsEnabled)
                    {
                        resultsListing.DisableAperture(DisplayInfo.Name);
                    }
                    else
                    {
                        resultsListing.EnableAperture(DisplayInfo.Name);
                    }
                    // Raises a change notification for IsEnabled without changing its value, so
                    // bindings read the flag again.
                    NotifyOfPropertyChange(nameof(IsEnabled));
                });
            }
        }

        private readonly ReadOnlyProperty<int> _apertureCount;

        private readonly SourceCache<ApertureToggleViewModel, ApertureName> _apertureToggles;
        private readonly ReadOnlyProperty<bool?> _areAllAperturesEnabled;
        private readonly ReadOnlyObservableCollection<ApertureToggleViewModel> _enabledApertureToggles;
        private readonly ReadOnlyObservableCollection<ApertureToggleViewModel> _sortedApertureToggles;



        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ToggleAllAperturesCommand { get; set; }
        public ReadOnlyObservableCollection<ApertureToggleViewModel> ApertureSelectors => _sortedApertureToggles;

        /// <summary>
        /// A null backing property gives false. Otherwise its value passes through, and that value
        /// can itself be null.
        /// </summary>
        public bool? AreAllAperturesEnabled => _areAllAperturesEnabled == null ? false : _areAllAperturesEnabled.Value;
        public int ApertureCount => _apertureCount?.Value ?? 0;
        private Task ToggleAllApertures(FilteredResultsListing resultsListing)
        {
            return Task.Run(() =>
            {
                // Only true disables everything. False and null both enable every available
                // aperture.
                if (AreAllAperturesEnabled == true)
                {
                    // ToList copies the available apertures first, so the loop walks a fixed list
                    // while each call changes the listing.
                    resultsListing.AvailableApertures.ToList().ForEach(resultsListing.DisableAperture);
                }
                else
                {
                    resultsListing.AvailableApertures.ToList().ForEach(resultsListing.EnableAperture);
                }
            });
        }
    }
}
