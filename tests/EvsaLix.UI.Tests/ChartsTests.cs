using System;
using System.Collections.Generic;
using EvsaLix.Results;
using EvsaLix.Results.Apertures;
using EvsaLix.UI.Charts;
using Xunit;

namespace EvsaLix.UI.Tests
{
    // StripChartSeries (and so StripChartViewModel, ChartsViewModel's charts and ChartDataBuilder's
    // input) holds a System.Windows.Media.Color, which needs PresentationCore: not loadable on Mono.
    public class ChartsTests
    {
        private static readonly ResultValueIdentifier Power = new ResultIdentifier("Power").ForAperture(ApertureName.Full);
        private static readonly ResultValueIdentifier Width = new ResultIdentifier("Width").ForAperture(ApertureName.Full);

        [Fact]
        public void EnablingAChartAddsItsHostAndDisposingItRemovesBoth()
        {
            var controller = new ChartsController();
            var events = new List<string>();
            controller.HostAdded.Subscribe(h => events.Add("host+"));
            controller.HostRemoved.Subscribe(h => events.Add("host-"));
            controller.ChartEnabled.Subscribe(c => events.Add("chart+ " + c.ResultValueIdentifier.ResultIdentifier.Name));
            controller.ChartDisabled.Subscribe(c => events.Add("chart- " + c.ResultValueIdentifier.ResultIdentifier.Name));

            var subscription = controller.EnableChart(Power);

            Assert.Equal(new[] { "host+", "chart+ Power" }, events);
            Assert.Equal(new[] { subscription.Identifier }, controller.FindCharts(Power));
            Assert.Equal(new[] { Power }, controller.GetResultsForHost(subscription.Identifier.Host));

            subscription.Dispose();

            Assert.Equal(new[] { "host+", "chart+ Power", "chart- Power", "host-" }, events);
            Assert.Empty(controller.Charts);
            Assert.Empty(controller.Hosts);
        }

        [Fact]
        public void ChartsAndHostsLiveWhileAnySubscriptionHoldsThem()
        {
            var controller = new ChartsController();
            var first = controller.EnableChart(Power);
            var host = first.Identifier.Host;

            // The same result again joins its chart; another result asked for on that host shares it.
            var second = controller.EnableChart(Power);
            var other = controller.EnableChart(Width, host);
            Assert.Equal(first.Identifier, second.Identifier);
            Assert.Single(controller.Hosts);
            Assert.Equal(new[] { Power, Width }, controller.GetResultsForHost(host));

            first.Dispose();
            Assert.Equal(2, controller.Charts.Count);
            second.Dispose();
            Assert.Equal(new[] { Width }, controller.GetResultsForHost(host));

            // DisableChart drops every subscription of the chart, and with the last chart the host.
            controller.DisableChart(other.Identifier);
            Assert.Empty(controller.Charts);
            Assert.Empty(controller.Hosts);

            // A host that is gone is not reused: the chart gets a new one.
            Assert.NotEqual(host, controller.EnableChart(Width, host).Identifier.Host);
        }
    }
}
