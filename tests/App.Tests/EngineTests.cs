/*
 * Checks that the base Cfr stage passes its input through as output and averages the power before
 * CFR: (1 + 1 + 4 + 1) / 4 = 1.75.
 */
using SignalStudio;
using SignalStudio.Engine;
using Xunit;

namespace App.Tests
{
    public class EngineTests
    {
        [Fact]
        public void CfrBaseLeavesTheWaveformAndMeasuresItsPapr()
        {
            var iq = new[] { new Complex(1, 0), new Complex(0, 1), new Complex(2, 0), new Complex(0, -1) };
            var cfr = new Cfr { Input = new SmallWaveform64(iq, new byte[4]) };
            cfr.Run();
            Assert.Same(cfr.Input, cfr.Output);
            Assert.Equal(1.75, cfr.AverageBeforeCFR, 6);
        }
    }
}
