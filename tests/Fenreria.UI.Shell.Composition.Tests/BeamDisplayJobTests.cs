/*
 * Feeds the 2D beam display adapter from the composed program graph. The test connects the
 * software camera, builds FrameComputerBeamDisplayAdapter from the graph's immediate frame
 * computers, cursor and results provider, and records the frames and cursor points the adapter
 * publishes. Because the collection is ProfilerGraphCollection, xUnit does not run this test in
 * parallel with the other tests that share ProfilerGraph.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using EvsaLix.UI.BeamDisplay;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.UI.Client.BeamDisplay;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.Results;
using Xunit;

namespace Fenreria.UI.Shell.Composition.Tests
{
    /// <summary>
    /// The 2D beam display's feed, through the program's composition to the software camera.
    /// </summary>
    [Collection(ProfilerGraphCollection.Name)]
    public class BeamDisplayJobTests
    {
        [Fact]
        public async Task CameraFramesReachTheBeamDisplayWhileItIsSubscribed()
        {
            ProfilerGraph.ConnectBeamMaker();
            var controller = ProfilerGraph.Get<IDataSourceController>();
            var adapter = new FrameComputerBeamDisplayAdapter(
                ProfilerGraph.Get<IManageFrameComputersImmediate>(),
                ProfilerGraph.Get<ICursor>(),
                ProfilerGraph.Get<IResultsProvider>());
            var frames = new List<FrameDisplay>();
            var cursor = new List<Point>();
            // Frames and cursor points can arrive on other threads, so each list is locked both
            // when it is written and when it is read.
            adapter.FrameChanged.Subscribe(f => { lock (frames) frames.Add(f); });
            adapter.CursorPositionChanged.Subscribe(p => { lock (cursor) cursor.Add(p); });

            // Subscribing before capture is enabled means the first frames already reach the
            // adapter.
            await adapter.Subscribe();
            controller.EnableCapture();
            try
            {
                ProfilerGraph.WaitFor(() => { lock (frames) return frames.Count >= 2; }, "no camera frame reached the display");
                lock (frames)
                {
                    // Every frame must carry data whose length is Width times Height; a 640 by 480
                    // frame, for example, must hold 307200 values.
                    Assert.All(frames, f => Assert.True(f.HasData && f.Width > 0 && f.GetData().Length == f.Width * f.Height));
                }

                // The display's cursor moves the engine's cursor, whose change comes back.
                adapter.OverrideCursorPosition(new Point(12, 34));
                ProfilerGraph.WaitFor(() => { lock (cursor) return cursor.Contains(new Point(12, 34)); }, "the cursor did not come back");
                Assert.Equal(new Point(12, 34), adapter.CursorPosition);
            }
            finally
            {
                // Unsubscribing in finally stops the adapter taking frames even when an assertion
                // fails.
                await adapter.Unsubscribe();
            }

            // Unsubscribed, it takes no more frames.
            int count;
            // The count is taken after unsubscribing; the capture then runs for another 500 ms, so
            // any frame still reaching the adapter would raise the count.
            lock (frames)
                count = frames.Count;
            await Task.Delay(500);
            controller.DisableCapture();
            lock (frames)
                Assert.Equal(count, frames.Count);
        }
    }
}
