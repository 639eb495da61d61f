/*
 * Builds the grouped, sorted list of result displays for a BeamPeek device and keeps the beam
 * width results in step with the selected beam width basis. The constructor prepares two fluence
 * translators, subscribes to basis changes, loads every result into groups through LoadResults,
 * and then applies the current basis once more. On each basis change the three width results in
 * the "Frame (Quantitative)" group are hidden, and then the one matching the basis is shown and
 * locked, so only that one stays visible.
 */
using BeamPeek;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Results;
using EvsaLix.UI.UserInput;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using BeamPeekCommon.Routers;
using DynamicData;
using System;
using System.Linq;
using System.Reactive;
using Fenreria.UI.Client.Results;
using BeamPeek.Interfaces.ResultEngine;
using System.Windows;
using EvsaLix.Composition;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using BeamPeek.Interfaces.BeamPeek;
using System.Reactive.Linq;
using Fenreria.UI.Client.Controllers;
using static BeamPeek.Interfaces.Events;
using BeamPeek.Interfaces.Common.Routers;
using EvsaLix.UI.Views;

namespace BeamPeek.UI.ViewModels
{
    public class ResultsViewModel : ResultDisplayCollection
    {
        private IResultsProvider _resultsProvider;
        private readonly IResultDisplayInfoProvider2 _resultiDisplayInfoProvider;

        public ResultsViewModel(IPersisterSelector persisterSelector, IResultsProvider resultsProvider, IResultDisplayInfoProvider2 resultiDisplayInfoProvider,
            IBeamWidthBasisNotifier beamWidthBasisNotifier, TranslationSettings translationSettings)
            : base(persisterSelector)
        {
            _resultsProvider = resultsProvider ?? throw new ArgumentNullException(nameof(resultsProvider));
            _resultiDisplayInfoProvider = resultiDisplayInfoProvider;

            // Both fluence translators are fetched by a key made of the IFluenceTranslator
            // interface name plus a suffix. QuantifierOverride is set to None on each before
            // LoadResults creates any result listener.
            var powerDensityMinNonZeroValueTranslator =
                _resultsProvider.GetTranslator<IFluenceTranslator>($"{Fenreria.Interfaces.ResultEngine.ResultTranslatorInterfaces.IFluenceTranslator}.avg_PE_Density");
            powerDensityMinNonZeroValueTranslator.QuantifierOverride = EvsaLix.Results.Translation.EnergyUnitQuantifier.None;

            var powerDensityWaistTranslator =
                resultsProvider.GetTranslator<IFluenceTranslator>($"{Fenreria.Interfaces.ResultEngine.ResultTranslatorInterfaces.IFluenceTranslator}.powerDensityWaist");
            powerDensityWaistTranslator.QuantifierOverride = EnergyUnitQuantifier.None;

            // Requests the full-aperture beam width result before the displays are built; the
            // returned value is not kept.
            resultsProvider.GetResult(new ResultValueIdentifier(ResultNames.BeamWidth, EvsaLix.Results.Apertures.ApertureName.Full), false);
            // StartWith makes the subscription handle the current basis right away, not only later
            // changes.
            beamWidthBasisNotifier.CurrentBasisChange.StartWith(beamWidthBasisNotifier.CurrentBasis).Subscribe(ConfigureEnabledWidthResults);

            var bpRouter = new BeamwidthBasisRouter();

            // LoadResults must run before the second ConfigureEnabledWidthResults call, because
            // the width results are found by searching the groups LoadResults adds. The StartWith
            // value is handled synchronously at subscription time, before those groups exist.
            LoadResults();
            ConfigureEnabledWidthResults(beamWidthBasisNotifier.CurrentBasis);
        }

        /// <summary>
        /// Groups keep the order in which their first result appears in GetAllResultInfo, and
        /// results keep their order within a group. For example, results in groups A, B, A give A
        /// sort order 1 with results 1 and 2, and B sort order 2 with result 1. Every item must be
        /// a GroupedResultDefinition, or Cast throws InvalidCastException when the query runs.
        /// </summary>
        private void LoadResults()
        {
            var groupSort = 1;
            var groups = _resultsProvider.GetAllResultInfo()
            .Cast<GroupedResultDefinition>()
                .GroupBy(r => r.Group)
                .Select(g =>
                {
                    var resultSort = 1;
                    var resultGroup = new ResultGroup(_resultiDisplayInfoProvider.GetGroupDisplayInfo(g.Key))
                    {
                        GroupSortOrder = (SortOrder)groupSort++,
                    };

                    resultGroup.AddResults(g.Select(result =>
                    {
                        // Only the result name is taken from the definition; the display
                        // identifier always uses the full aperture.
                        var resultDisplay = new ResultDisplay(_resultiDisplayInfoProvider.GetResultDisplayInfo(result), new ResultValueIdentifier(result.Identifier.Name, EvsaLix.Results.Apertures.ApertureName.Full))
                        {
                            SortOrder = (SortOrder)resultSort++,
                        };

                        resultDisplay.SetValueListener(_resultsProvider.GetTranslatedListener(resultDisplay.Identifier));

                        // Every loaded result starts visible, enabled and toggleable;
                        // ConfigureEnabledWidthResults then hides the width results that do not
                        // match the basis.
                        ShowAndEnableResult(resultDisplay);

                        return resultDisplay;
                    }));

                    return resultGroup;
                })
                .ToList();
            AddGroups(groups);
        }

        /// <summary>
        /// The default enabled state comes from BeamPeekResultsFilter and is keyed only by result
        /// name.
        /// </summary>
        protected override bool IsResultEnabledByDefault(IResultDisplay resultDisplay)
        {
            return BeamPeekResultsFilter.IsEnabledByDefault(resultDisplay.Identifier.ResultIdentifier.Name);
        }

        /// <summary>
        /// Order matters: all three width results are hidden first, then the one named by
        /// BasisToName is shown and locked. With PercentOfPeak, for example, smallestAperture865
        /// and d4Sigma end up hidden, and percentOfPeak ends up visible and enabled with
        /// AllowToggle false.
        /// </summary>
        private void ConfigureEnabledWidthResults(EvsaLix.Results.BeamWidthBasisType basis)
        {
            FindAndUpdateBeamWidthResult(r => r.Identifier.ResultIdentifier.Name == "smallestAperture865", HideAndDisableResult);
            FindAndUpdateBeamWidthResult(r => r.Identifier.ResultIdentifier.Name == "d4Sigma", HideAndDisableResult);
            FindAndUpdateBeamWidthResult(r => r.Identifier.ResultIdentifier.Name == "percentOfPeak", HideAndDisableResult);
            FindAndUpdateBeamWidthResult(r => r.Identifier.ResultIdentifier.Name == BasisToName(basis), ShowAndEnableResultLock);
        }

        /// <summary>
        /// Any basis other than PercentOfPeak and SmallestSlit maps to d4Sigma.
        /// </summary>
        private string BasisToName(EvsaLix.Results.BeamWidthBasisType basis)
        {
            switch (basis)
            {
                case BeamWidthBasisType.PercentOfPeak:
                    return "percentOfPeak";
                case BeamWidthBasisType.SmallestSlit:
                    return "smallestAperture865";
                default:
                    return "d4Sigma";
            }
        }

        /// <summary>
        /// AllowToggle is left true, so toggling stays allowed after the result is shown and
        /// enabled.
        /// </summary>
        private static void ShowAndEnableResult(IResultDisplay display, ResultGroup group = null)
        {
            display.AllowToggle = true;
            display.IsVisible = true;
            display.Enable();
        }

        /// <summary>
        /// Toggling is allowed only while Enable runs and is then turned off, which leaves the
        /// result enabled with AllowToggle false.
        /// </summary>
        private static void ShowAndEnableResultLock(IResultDisplay display, ResultGroup group = null)
        {
            display.AllowToggle = true;
            display.IsVisible = true;
            display.Enable();
            display.AllowToggle = false;
        }

        /// <summary>
        /// Only results inside the group named "Frame (Quantitative)" are searched; a matching
        /// result in any other group is left unchanged.
        /// </summary>
        private void FindAndUpdateBeamWidthResult(Func<IResultDisplay, bool> resultFilter, Action<IResultDisplay, ResultGroup> action)
        {
            FindAndUpdateResults(g => g.GroupName == "Frame (Quantitative)", resultFilter, action);
        }

        /// <summary>
        /// Uses the same open, change, close pattern as ShowAndEnableResultLock and ends with the
        /// result hidden, disabled and with AllowToggle false.
        /// </summary>
        private static void HideAndDisableResult(IResultDisplay display, ResultGroup group = null)
        {
            display.IsVisible = false;
            display.AllowToggle = true;
            display.Disable();
            display.AllowToggle = false;
        }

        /// <summary>
        /// Clears AllowToggle only; visibility and enabled state stay as they are.
        /// </summary>
        private static void DisallowResultToggling(IResultDisplay display, ResultGroup group)
        {
            display.AllowToggle = false;
        }
    }
}
