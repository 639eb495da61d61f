/*
 * Runs ViewModelBase through TestViewModel, a subclass with one required property, one
 * force-updated property and a counted disposal hook. It also calls the static path and state
 * helpers directly. Each test builds its own objects, so no state carries from one test to the
 * next.
 */
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.UI.ViewModels;
using Xunit;

namespace EvsaLix.UI.Tests
{
    // The rules of the framework pieces the client and BeamPeek view models rest on: disposal of a
    // view model (the loaders dispose theirs asynchronously), validation (the licence key gates
    // activation), forced property changes, the shortened caption path and state values applied
    // with a default (setup loading).
    public class ClientFrameworkTests
    {
        private sealed class TestViewModel : ViewModelBase
        {
            private string _key;
            private int _count;

            public int DisposeCalls { get; private set; }

            /// <summary>
            /// Required makes a null or empty Key an error, and a fresh view model's Key is null.
            /// </summary>
            [Required]
            public string Key
            {
                get => _key;
                set => UpdateProperty(ref _key, value);
            }

            public int Count
            {
                get => _count;
                // Force raises PropertyChanged even when the new value equals the stored one.
                set => UpdateProperty(ref _count, value, PropertyUpdateOption.Force);
            }

            public void Validate() => ValidateProperty(nameof(Key));

            /// <summary>
            /// Counts calls so a test can show that the base class reaches this hook once, however
            /// many disposals are requested.
            /// </summary>
            protected override ValueTask DisposeAsync(bool disposing)
            {
                DisposeCalls++;
                return base.DisposeAsync(disposing);
            }
        }

        [Fact]
        public async Task AViewModelIsDisposedOnceWithWhatWasTiedToIt()
        {
            var vm = new TestViewModel();
            var tied = new BooleanDisposable();
            // Ties the disposable's lifetime to the view model, so disposing the view model
            // disposes it too.
            tied.DisposeWith(vm);

            await vm.DisposeAsync();
            // A second, synchronous disposal after the async one must change nothing.
            vm.Dispose();

            Assert.True(tied.IsDisposed);
            Assert.True(vm.IsDisposed);
            Assert.Equal(1, vm.DisposeCalls);
        }

        [Fact]
        public void ValidationReportsTheAnnotatedRulesThroughErrorsChanged()
        {
            var vm = new TestViewModel();
            var changed = new List<string>();
            vm.ErrorsChanged += (s, e) => changed.Add(e.PropertyName);

            // Key is still null here, so the Required rule fails.
            vm.Validate();
            Assert.False(vm.GetErrors(nameof(TestViewModel.Key)).IsEmpty());
            Assert.True(vm.HasErrors);

            vm.Key = "ABC-123";
            vm.Validate();
            Assert.True(vm.GetErrors(nameof(TestViewModel.Key)).IsEmpty());
            Assert.False(vm.HasErrors);
            // ErrorsChanged fires once when the error appears and once when it clears, both times
            // for Key.
            Assert.Equal(new[] { nameof(TestViewModel.Key), nameof(TestViewModel.Key) }, changed);
        }

        [Fact]
        public void AForcedUpdateRaisesTheChangeForAnEqualValue()
        {
            var vm = new TestViewModel();
            var changes = 0;
            ((INotifyPropertyChanged)vm).PropertyChanged += (s, e) => changes += e.PropertyName == nameof(TestViewModel.Count) ? 1 : 0;

            // Both writes equal the default 0, yet each raises a change because Count forces it.
            vm.Count = 0;
            vm.Count = 0;

            Assert.Equal(2, changes);
        }

        [Fact]
        public void ALongPathKeepsItsStartAndFileNameWithinTheLength()
        {
            var shortPath = Path.Combine("C", "short.bpd");
            // A path already within 35 characters comes back unchanged.
            Assert.Equal(shortPath, PathDisplay.ShortenPathForDisplay(shortPath, 35));

            var longPath = Path.Combine("C", "Users", "someone", "Documents", "BeamPeek", "Runs", "2026", "Run42.bpd");
            var shortened = PathDisplay.ShortenPathForDisplay(longPath, 35);

            // The shortened form is exactly the limit long, keeping the first 10 characters and
            // the file name behind an ellipsis.
            Assert.Equal(35, shortened.Length);
            Assert.StartsWith(longPath.Substring(0, 10), shortened);
            Assert.EndsWith("..." + Path.DirectorySeparatorChar + "Run42.bpd", shortened);
        }

        [Fact]
        public void AStateValueIsAppliedOrItsDefaultWhenMissing()
        {
            var stored = new PersistentStateDictionary { ["Settings"] = new PersistentStateDictionary { ["Units"] = "mm" } };
            PersistentStateDictionary applied = null;

            // When the value is present, it is applied as stored and true is returned.
            Assert.True(stored.TryApplyValue("Settings", (PersistentStateDictionary s) => applied = s, new PersistentStateDictionary()));
            Assert.Equal("mm", applied.GetValue<string>("Units"));

            // When the key is missing, the default, an empty dictionary, is applied and false is
            // returned, which is why applied ends empty.
            Assert.False(new PersistentStateDictionary().TryApplyValue("Settings", (PersistentStateDictionary s) => applied = s, new PersistentStateDictionary()));
            Assert.Empty(applied);
        }
    }
}
