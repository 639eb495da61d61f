/*
 * Tests of rules in the data pipeline: reference counting of pooled memory, a buffer that keeps
 * only the latest waiting frame, disabling of a chained handler that keeps failing, and refusal of
 * settings saved by a newer version. Frames are built with `Data.Raw` over `CountingPool`
 * instances, so each test can count how many buffers went back to their pool. Every await is
 * wrapped in `Within`, so a hang fails the test instead of blocking it.
 */
using System;
using System.Threading.Tasks;
using EvsaLix.Buffers;
using EvsaLix.Configuration;
using EvsaLix.Extensions.ValueTypes;
using Xunit;

namespace EvsaLix.Profiling.Tests
{
    public class RuleTests
    {
        [Fact]
        public void Pooled_memory_goes_back_to_the_pool_once_when_the_last_borrower_disposes()
        {
            var pool = new CountingPool<byte>();
            var raw = Data.Raw(1, pool);
            // `raw` and its two borrows share one pooled array; it goes back to the pool only when
            // every holder has disposed.
            var borrowed = raw.Borrow();
            var borrowedAgain = borrowed.Borrow();

            raw.Dispose();
            borrowed.Dispose();
            // The second dispose of `borrowed` must not count again. Otherwise the array would be
            // returned while `borrowedAgain` still reads it.
            borrowed.Dispose();
            Assert.Equal(0, pool.Returned);
            Assert.Equal(1, borrowedAgain.Value());

            borrowedAgain.Dispose();
            borrowedAgain.Dispose();
            Assert.Equal(1, pool.Returned);
        }

        [Fact]
        public async Task Latest_only_buffer_drops_and_disposes_the_oldest_waiting_frame()
        {
            var buffer = new BufferingRawDataHandler();
            var entered = new TaskCompletionSource<bool>();
            var gate = new TaskCompletionSource<bool>();
            // The receiver records each frame and then blocks on `gate`, which keeps frame 1 in
            // progress while frames 2 and 3 arrive.
            var received = new Recorder(during: async () => { entered.TrySetResult(true); await gate.Task; });
            var pools = new[] { new CountingPool<byte>(), new CountingPool<byte>(), new CountingPool<byte>() };

            for (var i = 0; i < 3; i++)
            {
                // `raw` is disposed right after it is handed over, so any frame that survives in
                // the buffer must hold its own reference to the pooled memory.
                using (var raw = Data.Raw((byte)(i + 1), pools[i])) await buffer.HandleData(raw, d => received.HandleData(d, RawDataHandler.Empty)).Within();
                // Waits until frame 1 is inside the receiver, so frames 2 and 3 are the ones that
                // queue up behind it.
                if (i == 0) await entered.Task.Within();
            }

            // Frame 3 displaced frame 2, whose memory went back to its pool. Frame 1 is still held
            // by the blocked receiver, so its pool has nothing back yet.
            Assert.Equal(1, pools[1].Returned);
            Assert.Equal(0, pools[0].Returned);
            gate.SetResult(true);
            await Bounded.Until(() => pools[2].Returned == 1);
            // Only frames 1 and 3 are delivered; the dropped frame 2 never reaches the receiver.
            Assert.Equal(new[] { 1, 3 }, received.Values);
            await buffer.DisposeAsync().Within();
        }

        [Fact]
        public async Task A_failing_handler_is_disabled_at_its_limit()
        {
            var logger = new ListLogger();
            var calls = 0;
            var failing = new Recorder(during: () => { calls++; throw new InvalidOperationException(); });
            var after = new Recorder();
            var chain = new ChainingRawDataHandler(new IRawDataHandler[] { failing, after }, logger);

            for (byte i = 1; i <= 5; i++) await chain.HandleData(Data.Raw(i), RawDataHandler.Empty).Within();

            // The failing handler is called for frames 1 to 3 and then skipped.
            Assert.Equal(3, calls);
            Assert.Contains(logger.Errors, e => e.Contains("disabled"));
            // Frames 1 to 3 never reach `after`, so a failure also ends that frame's trip along
            // the chain. Once the handler is disabled, frames 4 and 5 pass through.
            Assert.Equal(new[] { 4, 5 }, after.Values);
        }

        [Fact]
        public async Task Settings_from_a_newer_version_are_refused()
        {
            var store = new MemoryStore();
            var buffer = new FrameBuffer();
            var walker = new ProcessorEngineSettingsWalker(new[] { new FrameBufferPersister(buffer) }, new IPersistent[0]);
            await walker.PersistSettings(store, new SettingsSaveOptions());
            // The settings written just above are stamped with version 1.1, which the walker
            // treats as newer than its own.
            store.States[ReservedSettingPaths.FileInfo] = new PersistentStateDictionary { { ProcessorEngineSettingsWalker.StateVersionKey, new Version(1, 1) } };
            store.States[ReservedPersisterPaths.Settings.Combine("ProcessorEngine").Combine("FrameBuffer")] = new PersistentStateDictionary { { "BufferCapacity", new FrameCount(3) } };

            await Assert.ThrowsAsync<PersistedFileVersionException>(() => walker.LoadSettings(store, new SettingsLoadOptions()));
            // The buffer keeps its capacity of 50 rather than the stored 3, so the version check
            // fails before any setting is applied.
            Assert.Equal(50, (await buffer.GetCapacity()).Value);
        }
    }
}
