/*
 * Tests of persistence in the UI layer: recent-file tracking in the app settings, broadcasting
 * named state to its subscribers for storing and loading, and app-settings values that are
 * restored and then kept. Each test builds a `PersisterSelector` over a `JsonAppSettings` file and
 * a `StateBroadcaster`, then checks the values after the settings have been persisted and read
 * again or after state has been stored and loaded.
 */
using System;
using System.IO;
using System.Reactive.Subjects;
using EvsaLix.Composition;
using EvsaLix.Configuration;
using Xunit;

namespace EvsaLix.UI.Configuration.Tests
{
    public class PersistenceTests
    {
        [Fact]
        public void FileTrackerKeepsRecentFilesInTheAppSettingsAndRefusesAMissingFile()
        {
            using (var folder = new TempFolder())
            {
                var settingsFile = folder.File("settings.json");
                var opened = folder.File("a.dat");
                var saved = folder.File("b.dat");
                File.WriteAllText(opened, "data");
                var appSettings = new JsonAppSettings(settingsFile);
                var proxy = new RecordingProxy();
                var tracker = new FileTracker(proxy, new PersisterSelector(appSettings, new StateBroadcaster()), "RecentDataFiles");
                var handler = new DataHandler(appSettings);

                // `DataHandler` never prompts, so both calls succeed only because each is given
                // its path.
                Assert.True(handler.Open(tracker, opened));
                Assert.True(handler.SaveAs(tracker, saved));
                // The refusal's message is SPResource.FileNotFound; Mono cannot read SPResource
                // (the assembly's attributes name PresentationFramework), so only the refusal
                // itself is checked here.
                Assert.Throws<FileNotFoundException>(() => handler.Open(tracker, folder.File("gone.dat")));
                appSettings.Persist();

                // Only `a.dat` reached the proxy; the refused `gone.dat` was never loaded.
                Assert.Equal(new[] { opened }, proxy.Loaded);
                Assert.Equal(saved, tracker.CurrentFile);
                // A new tracker over a new settings object reads the same file, so its recent list
                // comes only from what `Persist` wrote.
                var restored = new FileTracker(new RecordingProxy(), new PersisterSelector(new JsonAppSettings(settingsFile), new StateBroadcaster()), "RecentDataFiles");
                // Recent files are listed newest first: the saved file, then the opened one.
                Assert.Equal(new[] { saved, opened }, restored.RecentFiles.RecentFiles);
                File.Delete(saved);
                // Once the newer file is deleted, the next available file is the older one that
                // still exists.
                Assert.Equal(opened, restored.RecentFiles.GetNextAvailableFile());
            }
        }

        [Fact]
        public void StateBroadcastStoresAndLoadsNamedStateAcrossItsPersistents()
        {
            var broadcaster = new StateBroadcaster();
            var selector = new PersisterSelector(new JsonAppSettings(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json")), broadcaster);
            var trunk = new PersistentStateDictionary { ["Gain"] = 2 };
            // The trunk takes part in "Setup" by copying its gain in on store and back out on
            // load.
            broadcaster.StoreStateForKey("Setup").Subscribe(n => n.State.Add("Gain", trunk["Gain"]));
            broadcaster.LoadStateForKey("Setup").Subscribe(n => trunk["Gain"] = n.State["Gain"]);
            var palette = "Bright";
            // The subscription reads the palette through the getter when storing and writes it
            // through the setter when loading.
            selector.Setup.Subscribe(SettingPath.Create("Views", "BeamDisplay"), "Palette", () => palette, p => palette = p, "Bright");
            var expanded = new BehaviorSubject<bool>(false);
            selector.Setup.Subscribe(SettingPath.Create("Results", "Peak")).Subscribe("Expanded", expanded, expanded.OnNext, false);
            bool? loadingSeen = null;
            broadcaster.LoadStateForKey("Setup").Subscribe(_ => loadingSeen = broadcaster.IsLoading);

            // These values are stored under "Setup"; the changes made afterwards must be undone by
            // loading.
            palette = "Ice";
            expanded.OnNext(true);
            var setup = new PersistentStateDictionary();
            broadcaster.StoreState(setup, "Setup");
            palette = "Fire";
            expanded.OnNext(false);
            trunk["Gain"] = 5;
            var data = new PersistentStateDictionary();
            // Storing under "Data" reaches none of the "Setup" subscribers, so that dictionary
            // stays empty.
            broadcaster.StoreState(data, "Data");
            broadcaster.LoadState(setup, "Setup");

            Assert.Equal(2, trunk["Gain"]);
            Assert.Equal("Ice", palette);
            Assert.True(expanded.Value);
            // `IsLoading` is true while load subscribers run and false once loading ends.
            Assert.True(loadingSeen);
            Assert.False(broadcaster.IsLoading);
            Assert.Empty(data);
        }

        [Fact]
        public void AppSettingsStateRestoresAValueThenPersistsItsChanges()
        {
            var settingsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            try
            {
                var first = new JsonAppSettings(settingsFile);
                var units = new Subject<string>();
                string applied = null;
                new PersisterSelector(first, new StateBroadcaster()).AppSettings
                    .Subscribe(SettingPath.Create("logging")).Subscribe("Units", units, u => applied = u, "mm");
                Assert.Equal("mm", applied);
                // A new value on the subject is written into the app settings and marks them
                // changed.
                units.OnNext("um");
                Assert.True(first.HasChanges);
                first.Persist();

                new PersisterSelector(new JsonAppSettings(settingsFile), new StateBroadcaster()).AppSettings
                    .Subscribe(SettingPath.Create("logging")).Subscribe("Units", new Subject<string>(), u => applied = u, "mm");

                // The second run reads "um" from the file instead of falling back to the default.
                Assert.Equal("um", applied);
            }
            finally
            {
                File.Delete(settingsFile);
            }
        }
    }
}
