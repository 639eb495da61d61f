using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using EvsaLix.UI.ViewModels;
using Xunit;

namespace EvsaLix.UI.Tests
{
    // A view model property bound to a setting elsewhere (the client's router properties): values
    // pushed by the observable reach the property, values set on it reach the setter.
    public class TwoWayPropertyTests
    {
        private sealed class GainViewModel : ViewModelBase
        {
            public GainViewModel(IObservable<double> source, Action<double> setter)
            {
                Gain = TwoWayProperty.Create(this, vm => vm.GainValue, source, () => 1.0, setter, null, v => Math.Min(v, 10.0));
            }

            public TwoWayProperty<double> Gain { get; }

            public double GainValue
            {
                get => Gain.Value;
                set => Gain.Value = value;
            }
        }

        [Fact]
        public void A_pushed_value_reaches_the_property_and_a_set_value_reaches_the_setter()
        {
            var source = new Subject<double>();
            var sent = new List<double>();
            var changes = new List<string>();
            using (var viewModel = new GainViewModel(source, sent.Add))
            {
                viewModel.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
                Assert.Equal(1.0, viewModel.GainValue);

                source.OnNext(4.0);

                Assert.Equal(4.0, viewModel.GainValue);
                Assert.Equal(new[] { nameof(GainViewModel.GainValue) }, changes);
                Assert.Empty(sent);

                viewModel.GainValue = 20.0;
                viewModel.GainValue = 10.0;

                Assert.Equal(new[] { 10.0 }, sent);
                Assert.Equal(10.0, viewModel.GainValue);
            }
        }
    }
}
