extern alias StandIn;

using System;
using SignalStudio;
using StandIn::Instruments;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The envelope playback models against an arbitrary waveform generator of the stand-in.
    /// </summary>
    public sealed class EnvelopeModelTests : IDisposable
    {
        private readonly InstrumentServer server = new InstrumentServer();
        private readonly string address;

        public EnvelopeModelTests()
        {
            // The returned address is the one every model in this class connects to.
            address = server.Add(new WaveformGeneratorDevice("33522B"), 0);
        }

        public void Dispose()
        {
            server.Dispose();
        }

        private EnvelopePlaybackModel Model(bool awg)
        {
            // Both variants expose an EnvelopeSignalGeneratorModel, so each test runs the same
            // steps against either kind.
            var model = awg ? new AwgEnvelopePlaybackModel() : (EnvelopePlaybackModel)new SGEnvelopePlaybackModel();
            ModelLog.Host(model);
            model.EnvelopeSignalGeneratorModel.Address = address;
            return model;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BuildConnectAndDisconnectGoThroughTheConnectionsGenerator(bool awg)
        {
            var model = Model(awg);
            // Build(null) yields a disposable connection. Only the AWG model gets an
            // ArbitraryWaveformGenerator, and only it shares that object as its own driver.
            using (var connection = model.Build(null))
            {
                Assert.Equal(address, connection.Awg.Address);
                Assert.Equal(awg, connection.Awg.GetType() == typeof(ArbitraryWaveformGenerator));
                Assert.Equal(awg, model.EnvelopeSignalGeneratorModel.Driver == connection.Awg);
                Assert.True(model.Connect(connection));
                model.Disconnect(connection);
                Assert.False(model.IsConnected);
            }

            // Without a connection, Connect uses the address set on the model. An address no
            // device serves makes it return false rather than throw.
            Assert.True(model.Connect());
            model.EnvelopeSignalGeneratorModel.Address = "GPIB0::1::INSTR";
            Assert.False(model.Connect());
        }

        [Fact]
        public void CoupleShowsTheSettingsOfTheVisibleList()
        {
            var sg = Model(false);
            var eg = sg.EnvelopeSignalGeneratorModel;
            sg.RealtimeEnabledSetting.Value = true;
            // With realtime on, the generator model hides peak voltage and filter and shows IQ
            // delay and address; turning realtime off brings peak voltage back.
            Assert.Equal(new[] { false, true, true, false }, new[] { eg.PeakVoltageSetting.Visible, eg.IQDelaySetting.Visible, eg.AddressSetting.Visible, eg.FilterSetting.Visible });
            sg.RealtimeEnabledSetting.Value = false;
            Assert.True(eg.PeakVoltageSetting.Visible);

            var awg = Model(true).EnvelopeSignalGeneratorModel;
            // On the AWG model, tracking shows IQ delay, hides the filter and keeps the address
            // visible.
            awg.TrackSetting.Value = true;
            Assert.Equal(new[] { true, false, true }, new[] { awg.IQDelaySetting.Visible, awg.FilterSetting.Visible, awg.AddressSetting.Visible });
        }

        [Theory]
        [InlineData(false, "Maker, N5182B", true)]
        [InlineData(false, "Maker, N5182A", false)]
        [InlineData(true, "Maker, N5182B", false)]
        public void CanSupportRealtimeTakesTheModelNumberOfTheIdentity(bool awg, string identity, bool realtime)
        {
            var model = Model(awg);
            // The identity is manufacturer, then model. The two generator cases differ only in the
            // model's last letter, and the AWG model reports no realtime support even for the
            // identity the generator accepts.
            model.EnvelopeSignalGeneratorModel.IdentitySetting.Value = identity;
            Assert.Equal(realtime, model.CanSupportRealtime());
        }

        [Fact]
        public void TheAwgModelNeitherPlaysNorSelects()
        {
            var model = Model(true);
            using (var connection = model.Build(null))
            {
                Assert.Throws<NotSupportedException>(() => model.Play(connection));
                Assert.Throws<NotSupportedException>(() => model.SelectWaveform(connection, "env"));
            }
        }

        [Fact]
        public void TheSGEnvelopeModelPlaysTheSelectedWaveform()
        {
            var model = Model(false);
            model.EnvelopeSignalGeneratorModel.OutputEnabledSetting.Value = true;
            using (var connection = model.Build(null))
            {
                model.Play(connection);
                Assert.StartsWith("-221,", connection.Awg.CheckErrorQueue());

                // After a selection, Play sets the ARB function and turns the output on because
                // OutputEnabled was set; the error queue must then come back empty.
                model.SelectWaveform(connection, "env");
                model.Play(connection);
                Assert.Equal("ARB", connection.Awg.Query(":FUNCtion?"));
                Assert.Equal("1", connection.Awg.Query(":OUTPut?"));
                Assert.Equal(string.Empty, connection.Awg.CheckErrorQueue());
            }
        }
    }
}
