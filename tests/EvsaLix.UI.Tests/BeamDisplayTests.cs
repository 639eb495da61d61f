using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using EvsaLix.Configuration;
using EvsaLix.Profiling;
using EvsaLix.UI.Adapters;
using EvsaLix.UI.BeamDisplay;
using EvsaLix.UI.Configuration;
using Xunit;

namespace EvsaLix.UI.Tests.Display
{
    public class BeamDisplayTests
    {
        [Fact]
        public async Task A_processed_frame_is_shown_and_read_at_a_point_in_calibrated_units()
        {
            var flows = new Flows();
            var adapter = new FrameAdapter(flows);
            FrameDisplay shown = null;
            adapter.FrameChanged.Subscribe(f => shown = f);
            await adapter.Subscribe();

            using (var frame = Beam.Frame()) await flows.Frames.HandleData(frame, ProcessedDataHandler.Empty);
            var reading = adapter.GetIntensityAtPosition(new Point(40, 20));

            Assert.Same(shown, adapter.CurrentFrame);
            Assert.Equal(Beam.Pixels(), shown.GetData().Take(Beam.Width * Beam.Height));
            Assert.Equal((4000, 4.0, "mW"), (reading.Intensity.Value, Math.Round(reading.TranslatedIntensity.Value, 9), reading.IntensityUnits));
            Assert.Equal((0.2, 0.1, "mm"), (Math.Round(reading.TranslatedPosition.X, 9), Math.Round(reading.TranslatedPosition.Y, 9), reading.PositionUnits));
        }

        [Fact]
        public async Task Both_adapters_read_the_nearest_pixel_clamp_to_the_edge_and_read_nothing_off_the_numbers()
        {
            var flows = new Flows();
            var plain = new FrameAdapter(flows);
            await plain.Subscribe();
            await flows.Frames.HandleData(Beam.Frame(), ProcessedDataHandler.Empty);
            var setFlows = new Flows();
            var sets = new SetAdapter(setFlows);
            await sets.Subscribe();
            var time = DateTime.Now;
            await setFlows.Frames.HandleData(Beam.Frame(time), ProcessedDataHandler.Empty);
            await setFlows.Results.HandleValues(new Stamp(time));
            var pixels = Beam.Pixels();

            foreach (var adapter in new IBeamDisplayAdapter[] { plain, sets })
            {
                var outside = adapter.GetIntensityAtPosition(new Point(-3, 900));
                Assert.Equal(pixels[20 * Beam.Width + 40], adapter.GetIntensityAtPosition(new Point(40.4, 19.6)).Intensity);
                Assert.Equal(pixels[21 * Beam.Width + 41], adapter.GetIntensityAtPosition(new Point(40.6, 20.5)).Intensity);
                Assert.Equal(pixels[47 * Beam.Width], outside.Intensity);
                Assert.Equal((-0.015, 4.5), (Math.Round(outside.TranslatedPosition.X, 9), Math.Round(outside.TranslatedPosition.Y, 9)));
                Assert.Null(adapter.GetIntensityAtPosition(new Point(double.NaN, 3)).Intensity);
                Assert.Null(adapter.GetIntensityAtPosition(null).Intensity);
            }
        }

        [Fact]
        public async Task A_new_frame_is_drawn_into_another_buffer_than_the_one_shown()
        {
            var flows = new Flows();
            var adapter = new FrameAdapter(flows);
            await adapter.Subscribe();

            await flows.Frames.HandleData(Beam.Frame(), ProcessedDataHandler.Empty);
            var first = adapter.CurrentFrame.GetData();
            await flows.Frames.HandleData(Beam.Frame(), ProcessedDataHandler.Empty);

            Assert.NotSame(first, adapter.CurrentFrame.GetData());
        }

        [Fact]
        public void Zoom_fits_the_frame_at_least_and_stops_at_the_largest_pixel_size()
        {
            var monitor = new PanZoomMonitor(400, 300, 20);
            monitor.SetViewPortSize(800, 450);
            Assert.Equal((1.5, 1.5, 20.0), (monitor.Zoom, monitor.MinZoom, monitor.MaxZoom));

            for (var i = 0; i < 20; i++) monitor.ZoomByDelta(new ZoomDelta(1, new Point(400, 225)));
            Assert.Equal(20, monitor.Zoom);
            for (var i = 0; i < 20; i++) monitor.ZoomByDelta(new ZoomDelta(-1, new Point(400, 225)));
            Assert.Equal(1.5, monitor.Zoom);

            // A view that showed the whole frame keeps showing it after a resize.
            monitor.SetViewPortSize(320, 480);
            Assert.Equal(0.8, monitor.Zoom, 9);
            Assert.Equal(new Rect(0, 0, 400, 300), monitor.DisplayBounds);
        }

        [Fact]
        public void Zooming_keeps_the_pixel_under_the_cursor_and_panning_stays_on_the_frame()
        {
            var monitor = new PanZoomMonitor(400, 300, 20);
            monitor.SetViewPortSize(800, 450);
            // At the fitting zoom the frame is centred and cannot move.
            monitor.PanByDelta(new DragDelta(new Point(0, 0), new Point(50, 50)));
            Assert.Equal(new Point(100, 0), monitor.PanLocation);

            monitor.SetZoom(4);
            var cursor = new Point(600, 300);
            var under = (cursor - monitor.PanLocation) / monitor.Zoom;
            monitor.ZoomByDelta(new ZoomDelta(1, cursor));
            Assert.Equal(under, (cursor - monitor.PanLocation) / monitor.Zoom);

            monitor.PanByDelta(new DragDelta(new Point(0, 0), new Point(-10000, 10000)));
            Assert.Equal(new Point(800 - 400 * 5.2, 0), monitor.PanLocation);
            Assert.Equal(400, monitor.DisplayBounds.Right, 9);
            Assert.Equal(0, monitor.DisplayBounds.Top);

            monitor.CenterOnFixedArea(new Rect(100, 50, 80, 60));
            Assert.Equal(7.5, monitor.Zoom);
            var area = monitor.DisplayBounds;
            Assert.Equal((140, 80, 60), (Math.Round(area.X + area.Width / 2, 9), area.Y + area.Height / 2, area.Height));
        }

        [Fact]
        public void The_palette_choice_is_kept_in_the_setup_and_read_back()
        {
            var store = new Store();
            var settings = new BeamDisplaySettings(store);
            var changes = new List<ColorPaletteType>();
            settings.ColorPaletteTypeChange.Subscribe(changes.Add);
            Assert.Equal(ColorPaletteType.Bright, settings.ColorPaletteType);

            settings.ChangeColorPalette(ColorPaletteType.Rainbow);
            settings.ChangeColorPalette(ColorPaletteType.Rainbow);
            store.Save();

            Assert.Equal(ColorPaletteType.Rainbow, Assert.Single(changes));
            Assert.Equal(ColorPaletteType.Rainbow, new BeamDisplaySettings(store).ColorPaletteType);
        }

        private static FrameDisplay Render(IProcessedData data, Func<(int, int), int[]> allocate)
        {
            var pixels = allocate((Beam.Width, Beam.Height));
            data.Buffers[0].Memory.Span.CopyTo(pixels);
            return new FrameDisplay(Beam.Width, Beam.Height, true, 0, DateTime.Now, pixels);
        }

        private sealed class FrameAdapter : ProcessedDataBeamDisplayAdapter
        {
            public FrameAdapter(Flows flows) : base(flows, new Translations()) { }

            protected override Task<FrameDisplay> CreateFrameDisplay(IProcessedData data, Func<(int, int), int[]> allocate) => Task.FromResult(Render(data, allocate));
        }

        private sealed class SetAdapter : ProfilingDataSetBeamDisplayAdapter
        {
            public SetAdapter(Flows flows) : base(flows, flows, new Translations()) { }

            protected override Task<FrameDisplay> CreateFrameDisplay(ProfilingDataSet dataSet, Func<(int width, int height), int[]> allocate) => Task.FromResult(Render(dataSet.ProcessedData, allocate));
        }

        /// <summary>
        /// The setup state: applies what it holds (or the default) and stores what the owner gives on Save.
        /// </summary>
        private sealed class Store : IPersisterSelector, ISubscribableState
        {
            private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
            private readonly List<Action> _saves = new List<Action>();

            public ISubscribableState Setup => this;
            public IDirectState AppSettings => null;
            public IFileSystem FileSystem => null;

            public void Save() => _saves.ForEach(s => s());

            public IDisposable Subscribe<T>(SettingPath path, string key, Func<T> get, Action<T> set, T defaultValue)
            {
                var name = path + "/" + key;
                set(_values.TryGetValue(name, out var value) ? (T)value : defaultValue);
                _saves.Add(() => _values[name] = get());
                return this;
            }

            public ISubscribableState Subscribe(SettingPath path) => throw new NotSupportedException();
            public void Subscribe<T>(string key, IObservable<T> source, Action<T> apply, T defaultValue) => throw new NotSupportedException();
            public void Dispose() { }
        }
    }
}
