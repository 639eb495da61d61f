/*
 * Runs one xUnit test over a ControllerRig: it takes the result translator with its
 * name-enumeration and translation-settings interfaces, plus the engine's partition manager and
 * process monitor, and builds a ResultsProvider over them. Listeners for a beam width and for its
 * sample-size statistic are enabled before the data source is connected and four frames are run,
 * so every calculation reaches them. The test then compares raw, translated and formatted values
 * and the display name, and switches the beam-width units to check that the translated listener
 * and its units stream follow while the count does not change.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using EvsaLix.Results;
using EvsaLix.Results.Apertures;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Results;
using Xunit;

namespace Fenreria.UI.Client.Profiling.Tests
{
    /// <summary>
    /// The results the displays show, through the results provider on the profiler trunk's
    /// result engine and translator.
    /// </summary>
    public class ResultControllerTests
    {
        /// <summary>
        /// After a capture the listeners of a beam width hold the engine's value, the
        /// translated one in the beam-width units (µm, then mm once chosen) and a statistic's
        /// sample size; the results are listed by group and the calculation is told; a listener
        /// tells when it is enabled and names its partition once when asked.
        /// </summary>
        [Fact]
        public void Result_values_and_their_translations_reach_the_listeners()
        {
            // The nested usings dispose the capture controller, then the data source, then the
            // rig.
            using (var rig = new ControllerRig())
            using (var dataSource = rig.NewDataSourceController())
            using (var capture = rig.NewFrameCaptureController())
            {
                var translator = (IResultTranslator)rig.GetSupportInterface(Controllers.CoreLogicType.ResultTranslator);
                var names = translator.GetInterface<IEnumerateResultNames>(ResultTranslatorInterfaces.IEnumerateResultNamesTrunkLabel.ToString());
                var settings = translator.GetInterface<TranslationSettings>(ResultTranslatorInterfaces.ITranslationSettingsTrunkLabel.ToString());
                var partitions = rig.Engine<IPartitionManager>(ResultEngineInterfaces.IProcessPartitionManagerTrunkLabel);
                var monitor = rig.Engine<IMonitorProcesses>(ResultEngineInterfaces.ProcessorMonitor);
                // The provider is disposed before the controllers and the rig that supply its
                // interfaces.
                using (var provider = new ResultsProvider(translator, names, partitions, monitor))
                {
                    var width = new ResultValueIdentifier(new ResultIdentifier("BeamWidthX"), new ApertureName("Full Frame"));
                    // The statistic shares the width's result and aperture, so the count listener
                    // reports the sample size of that same result.
                    var samples = new StatisticValueIdentifier(width.ResultIdentifier, width.ApertureName, StatisticIdentifiers.SampleSize);
                    // This is checked before any capture, so the result list does not depend on a
                    // frame having been calculated.
                    Assert.Contains(provider.GetAllResultInfo(), d => d.Identifier == width.ResultIdentifier && d.ResultType == ResultType.Spatial);

                    int calculated = 0;
                    // The counter goes up once for each ResultsCalculated notification, and the
                    // subscription is disposed together with the listeners.
                    using (provider.ResultsCalculated.Subscribe(_ => calculated++))
                    using (var raw = provider.GetListener(width, false))
                    using (var shown = provider.GetTranslatedListener(width, false))
                    using (var count = provider.GetTranslatedListener(samples, false))
                    {
                        var units = new List<string>();
                        var enabled = new List<bool>();
                        // These are subscribed before Enable so that the change Enable makes is
                        // recorded, and the later check expects false, then true.
                        shown.UnitsChange.Subscribe(units.Add);
                        shown.IsEnabledChange.Subscribe(enabled.Add);
                        // All three listeners are enabled before the data source connects, so each
                        // of the four calculations reaches them.
                        raw.Enable();
                        shown.Enable();
                        count.Enable();
                        rig.Connect(dataSource);
                        // Four frames give four ResultsCalculated notifications and a sample size
                        // of 4.
                        rig.Run(dataSource, capture, 4);

                        // The provider's own result is read after the run, and the raw listener
                        // must equal it exactly.
                        var engineValue = provider.GetResult(width, false).Value.Value;
                        Assert.Equal(4, calculated);
                        Assert.True(engineValue > 0);
                        Assert.Equal(engineValue, raw.Value);
                        // The engine measures in pixels; the software camera's beam is 500 µm wide.
                        var micrometres = shown.Value.Value;
                        // A precision of 0 compares whole micrometres, so for example 500.3
                        // passes.
                        Assert.Equal(500, micrometres, 0);
                        Assert.Equal("µm", shown.Units);
                        Assert.Equal("BeamWidthX", shown.DisplayName);
                        Assert.Equal(new[] { false, true }, enabled);
                        shown.IncludeParitionInDisplayName = true;
                        // Setting the flag a second time must not add the partition name twice.
                        shown.IncludeParitionInDisplayName = true;
                        Assert.Equal("BeamWidthX Full Frame", shown.DisplayName);
                        shown.IncludeParitionInDisplayName = false;
                        Assert.Equal("BeamWidthX", shown.DisplayName);
                        Assert.Equal(4, count.Value);

                        // The units change goes through the translator's settings and no new
                        // capture follows, so the translated listener has to update on its own.
                        settings.BeamWidthUnits = LengthUnits.Millimeters;

                        // For example, 500 µm becomes 0.5 mm, compared to 9 decimals.
                        Assert.Equal(micrometres / 1000, shown.Value.Value, 9);
                        Assert.Equal("mm", units.Last());
                        // The sample size is a count and does not change with the length units.
                        Assert.Equal(4, count.Value);
                        // The formatted text is the millimetre value written with the translator's
                        // DefaultFormat.
                        Assert.Equal((micrometres / 1000).ToString(shown.Translator.DefaultFormat), shown.GetFormattedValue());
                        // Passes null as the data source before the listeners and controllers are
                        // disposed.
                        dataSource.ConnectToDataSource(null);
                    }
                }
            }
        }
    }
}
