/*
 * Tests the hardware screens' view models over composed applications. It covers property grid rows
 * bound to settings, the hardware manager's chooser, connecting through a playback view model,
 * CheckConnection, starting the interactive IO tool, the workspace and the Tools menu. Tests that
 * connect point the LocalSettings file at a temporary path and swap in a plain
 * SynchronizationContext, and they restore both in finally. Dialogs.Install records the dialogs a
 * screen shows, so tests can assert on them without a UI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MatlabStandIn;
using SignalStudio;
using SignalStudio.Controls;
using SignalStudio.Framework;
using SignalStudio.Framework.MainMenu;
using SignalStudio.Framework.MainMenu.Models;
using SignalStudio.Framework.Shell;
using SignalStudio.Framework.ToolBars;
using SignalStudio.Framework.UpperInfo;
using SignalStudio.Hardware;
using SignalStudio.Hardware.Calibration;
using SignalStudio.Hardware.Capture;
using SignalStudio.Hardware.EnvelopePlayback;
using SignalStudio.Hardware.Playback;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The screens of the hardware: the property grid, the managers' choosers, connecting, and the
    /// workspace the shell shows.
    /// </summary>
    [Collection("Instruments")]
    public class ScreenTests
    {
        private readonly InstrumentFixture f;

        public ScreenTests(InstrumentFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// The result is null when no row shows the setting, and SingleOrDefault throws if two rows
        /// share one.
        /// </summary>
        private static PropertyGridItem Row(PropertyGridViewModel grid, Setting setting) => grid.Rows.SingleOrDefault(x => x.Setting == setting);

        /// <summary>
        /// Activation is asynchronous; the test blocks until it completes.
        /// </summary>
        private static void Activate(IActivate screen) => screen.ActivateAsync(CancellationToken.None).Wait();

        [Fact]
        public void EachValueTypeHasItsEditorAndAnEditSetsTheSetting()
        {
            var model = new SGPlaybackModel();
            var sg = model.SignalGeneratorModel;
            var grid = new PropertyGridViewModel(model.DetailSettings());
            var frequency = Row(grid, sg.FrequencySetting);
            var output = Row(grid, sg.RFOutputEnabledSetting);
            var pulse = Row(grid, sg.MarkerRoutingPulseSetting);
            var heard = new List<string>();
            // The handler is attached before any edit, so every notification from the frequency
            // row is recorded.
            frequency.PropertyChanged += (s, e) => heard.Add(e.PropertyName);

            Assert.Equal(new[] { PropertyEditor.Text, PropertyEditor.CheckBox, PropertyEditor.Choice }, new[] { frequency.Editor, output.Editor, pulse.Editor });
            // IsConnected has no row, so Row returns null for it.
            Assert.Null(Row(grid, sg.IsConnectedSetting));
            // The choices are every MarkerRouting value in declaration order.
            Assert.Equal(Enum.GetValues(typeof(MarkerRouting)).Cast<object>(), pulse.Choices);
            Assert.Equal("Frequency", frequency.DisplayName);
            // 1e9 is shown without an exponent, while the text "2.5e9" below is still parsed.
            Assert.Equal("1000000000", frequency.Text);

            frequency.Text = "2.5e9";
            output.IsChecked = false;
            pulse.SelectedChoice = MarkerRouting.Marker3;
            // Unparseable text throws and leaves the frequency at 2.5e9, as the next assertion
            // shows.
            Assert.ThrowsAny<Exception>(() => frequency.Text = "fast");

            Assert.Equal(new object[] { 2.5e9, false, MarkerRouting.Marker3 }, new object[] { model.Frequency, model.RFOutputEnabled, sg.MarkerRoutingPulse });
            Assert.Contains("Text", heard);
            // A change made on the model reaches the row's Text.
            sg.Frequency = 3e9;
            Assert.Equal("3000000000", frequency.Text);
        }

        [Fact]
        public void AnEditCouplesTheModelAndTheGridFollowsWhatItShowsAndHides()
        {
            var model = new AwgEnvelopePlaybackModel();
            var awg = model.EnvelopeSignalGeneratorModel;
            // A setting hidden before the grid is built gets no row.
            awg.IQDelaySetting.Visible = false;
            var grid = new PropertyGridViewModel(model.DetailSettings());
            var filter = Row(grid, awg.FilterSetting);
            var heard = new List<string>();
            filter.PropertyChanged += (s, e) => heard.Add(e.PropertyName);
            Assert.Null(Row(grid, awg.IQDelaySetting));

            // Checking the output runs the generator's coupling, which changes which settings are
            // visible.
            Row(grid, awg.OutputEnabledSetting).IsChecked = true;

            // The generator's Couple shows the IQ delay and hides the filter.
            Assert.True(awg.OutputEnabledSetting.Value);
            Assert.NotNull(Row(grid, awg.IQDelaySetting));
            Assert.Null(Row(grid, awg.FilterSetting));
            // The filter row that was already built gets Visible false and raises a change for it,
            // even though the grid no longer lists it.
            Assert.False(filter.Visible);
            Assert.Contains("Visible", heard);
        }

        [Fact]
        public void TheManagerShowsTheChosenItemAndFollowsASelectionMadeElsewhere()
        {
            var application = ApplicationTests.Compose().SelectedApplication;
            var manager = application.EnvelopePlaybackManager;
            var vm = new HardwareManagerViewModel(manager);
            Activate(vm);
            // The envelope manager shows its configuration and the capture manager does not; the
            // property name is used as spelled.
            Assert.True(vm.ConfiguationVisible);
            Assert.False(new HardwareManagerViewModel(application.CaptureManager).ConfiguationVisible);
            Assert.IsType<AwgEnvelopePlaybackViewModel>(vm.ActiveItem);

            // Choosing a display name changes the manager's SelectedItem and activates a view
            // model over that same model.
            vm.SelectedDisplayName = "Signal Generator";
            Assert.Equal("Signal Generator", manager.SelectedItem.DisplayName);
            Assert.Same(manager.SelectedItem, ((HardwareViewModel)vm.ActiveItem).Model);

            // A selection made on the manager flows back to the view model's name and active item.
            manager.Select("Arbitrary Waveform Generator");
            Assert.Equal("Arbitrary Waveform Generator", vm.SelectedDisplayName);
            Assert.IsType<AwgEnvelopePlaybackViewModel>(vm.ActiveItem);
            Assert.Same(manager.SelectedItem, ((HardwareViewModel)vm.ActiveItem).Model);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ConnectedOnConnectsThroughTheStandInWhileConnectingAndOffDisconnects(bool reachable)
        {
            var model = (SGPlaybackModel)ApplicationTests.Compose().SelectedApplication.PlaybackManager.SelectedItem;
            var parts = f.SG.Split(new[] { "::" }, StringSplitOptions.None);
            model.SignalGeneratorModel.Address = reachable ? f.SG : string.Join("::", parts[0], parts[1], 0, parts[3]);
            // A connect saves the addresses in the local settings: a temporary file, not the user's.
            var localSettings = model.Get<LocalSettings>();
            localSettings.FileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var log = new ModelLog();
            // Registering ModelLog with the application's log captures the warning that a failed
            // connect writes.
            model.Ancestor<ApplicationBase>().Log.Register(log);
            var vm = new PlaybackViewModel(model);
            var context = SynchronizationContext.Current;
            // A plain SynchronizationContext posts continuations to the thread pool, so the
            // connect can finish without a UI dispatcher.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            try
            {
                vm.Connected = true;
                // IsConnecting is already true when the setter returns, before the connect has
                // finished.
                Assert.True(vm.IsConnecting);
                // The continuation clears IsConnecting, then sets Connected to what connected.
                Assert.True(SpinWait.SpinUntil(() => !vm.IsConnecting && vm.Connected == reachable, 10000));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                File.Delete(localSettings.FileName);
            }

            Assert.Equal(reachable, model.IsConnected);
            // The application's log tells why a connect failed.
            Assert.Equal(!reachable, log.Lines.Any(x => x.StartsWith("Warning: Cannot connect to " + model.SignalGeneratorModel.Address, StringComparison.Ordinal)));
            vm.Connected = false;
            // Turning Connected off disconnects at once, with no wait.
            Assert.False(model.IsConnected);
        }

        [Fact]
        public void CheckConnectionWithAnEmptyAddressSaysSoAndConnectsNothing()
        {
            var dialogs = Dialogs.Install();
            var vm = new SACaptureViewModel(new SACaptureModel(), null);

            // An empty address returns false and shows exactly one message box, with only an OK
            // button.
            Assert.False(vm.CheckConnection());

            var message = Assert.IsAssignableFrom<IMessageBox>(Assert.Single(dialogs.Shown));
            Assert.Equal("The instrument address is emtpy.", message.Message);
            Assert.Equal(MessageBoxOptions.Ok, message.Options);
        }

        [Fact]
        public void CheckConnectionWaitsForASlowConnectAndStartsNoSecondOne()
        {
            // A generator that takes a second to tell who it is, and counts how often it is asked.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int asked = 0;
            Task.Run(() =>
            {
                // Only one client is ever accepted, so both connects in this test use that one
                // socket.
                using (var client = listener.AcceptTcpClient())
                {
                    var reader = new StreamReader(client.GetStream());
                    var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
                    for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    {
                        if (line == "*IDN?")
                        {
                            Interlocked.Increment(ref asked);
                            // The one-second delay before answering the identity query keeps a
                            // connect running long enough for the check to overlap it.
                            Thread.Sleep(1000);
                        }

                        // Only queries get a reply: the identity query gets an identity string and
                        // every other query gets "1".
                        if (line.EndsWith("?"))
                        {
                            writer.WriteLine(line == "*IDN?" ? "Maker,X1,1,A.01" : "1");
                        }
                    }
                }
            });

            var model = (SGPlaybackModel)ApplicationTests.Compose().SelectedApplication.PlaybackManager.SelectedItem;
            model.SignalGeneratorModel.Address = "TCPIP0::127.0.0.1::" + ((IPEndPoint)listener.LocalEndpoint).Port + "::SOCKET";
            var localSettings = model.Get<LocalSettings>();
            localSettings.FileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            Dialogs.Install();
            var vm = new PlaybackViewModel(model);
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            try
            {
                // While not connected, CheckConnection starts a connect and returns true.
                Assert.True(vm.CheckConnection());
                Assert.True(SpinWait.SpinUntil(() => !vm.IsConnecting && vm.Connected, 10000));
                vm.Connected = false;

                // A check while a connect runs waits for that connect.
                vm.Connected = true;
                Assert.True(vm.IsConnecting);
                Assert.True(vm.CheckConnection());
                // A count of two shows that the check waited for the running connect and sent no
                // third identity query.
                Assert.Equal(2, asked);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                File.Delete(localSettings.FileName);
                // Closing the driver ends the socket, so the server loop's ReadLine returns null
                // and the task finishes.
                model.SignalGeneratorModel.Driver.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void InteractiveIOStartsTheConfiguredToolOnTheQuotedAddress()
        {
            // The tool is a script that writes down the arguments it was given.
            var model = (SGPlaybackModel)ApplicationTests.Compose().SelectedApplication.PlaybackManager.SelectedItem;
            model.SignalGeneratorModel.Address = f.SG;
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var tool = Path.Combine(dir, "tool.sh");
            var arguments = Path.Combine(dir, "arguments");
            // The script writes its argument count, then its first argument, one per line.
            File.WriteAllText(tool, "#!/bin/sh\nprintf '%s\\n' \"$#\" \"$1\" > '" + arguments + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + tool).WaitForExit();
            // The tool's path is read from the application settings found by reflection in the
            // assembly that defines Instrument, and is put back in finally.
            var settings = (System.Configuration.ApplicationSettingsBase)typeof(Instrument).Assembly
                .GetType("SignalStudio.Properties.Settings").GetProperty("Default").GetValue(null);
            var path = settings["InteractiveIOPath"];
            settings["InteractiveIOPath"] = tool;
            try
            {
                new PlaybackViewModel(model).InteractiveIO();
                // The tool runs as a separate process, so the test waits until both lines have
                // been written.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(arguments) && File.ReadAllLines(arguments).Length == 2, 10000));
                // One argument that equals the address shows that the address was quoted and
                // passed whole.
                Assert.Equal(new[] { "1", f.SG }, File.ReadAllLines(arguments));
            }
            finally
            {
                settings["InteractiveIOPath"] = path;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TheWorkspaceShowsEachManagerAndFileNewRestoresIt()
        {
            var container = ApplicationTests.Container();
            var workspace = Assert.Single(container.GetExportedValues<IWorkspace>());
            var application = container.GetExportedValue<IApplicationProvider>().ApplicationManager.SelectedApplication;
            Assert.True(workspace.IsDefault);
            Assert.Equal(0, workspace.Sequence);
            Assert.Same(application, workspace.Application);
            Assert.Equal("Application", workspace.DisplayName);
            var content = (HardwareWorkspaceViewModel)workspace.Content;
            Activate(content);
            // The lambda is evaluated again at each use, so the second call sees the items as they
            // are after New.
            Func<IEnumerable<Type>> shown = () => content.Items.Select(x => x.ActiveItem.GetType());
            Assert.Equal(new[] { typeof(SACaptureViewModel), typeof(PlaybackViewModel), typeof(AwgEnvelopePlaybackViewModel) }, shown());
            Assert.Equal(new[] { "Capture", "Playback", "EnvelopePlayback" }, content.Items.Select(x => x.DisplayName));
            var before = content.Items.ToList();
            // The envelope chooser is moved off its default, so the test can show that New
            // restores it.
            content.Items[2].SelectedDisplayName = "Signal Generator";

            new ShellViewModel(new[] { workspace }, container.GetExportedValue<IApplicationProvider>(), container.GetExportedValue<IMenu>(),
                container.GetExportedValue<IToolBars>(), container.GetExportedValue<IUpperInfo>()).New();

            Assert.All(before, x => Assert.False(x.IsActive));
            Assert.Empty(content.Items.Intersect(before));
            // New deactivates the old manager items and replaces them with new ones that are all
            // active.
            Assert.All(content.Items, x => Assert.True(x.IsActive));
            Assert.Equal(new[] { typeof(SACaptureViewModel), typeof(PlaybackViewModel), typeof(AwgEnvelopePlaybackViewModel) }, shown());
        }

        [Fact]
        public void ToolsStartsMatlabAndOpensTheCalibrationOfTheSelectedModels()
        {
            // Touching a type from MatlabStandIn loads that assembly before the Tools items run.
            Assert.NotNull(typeof(AutomationServer).Assembly);
            var dialogs = Dialogs.Install();
            var container = ApplicationTests.Container();
            var workspace = container.GetExportedValue<IWorkspace>();
            var tools = container.GetExportedValue<IMenu>().First(x => x.Name == "Tools").Children.Cast<MenuItem>().ToList();
            Assert.Equal(new[] { "Start MATLAB", "Calibration" }, tools.Select(x => x.Name));
            var playback = (PlaybackModel)workspace.Application.PlaybackManager.SelectedItem;
            // This sample clock must show up as the calibration model's sample rate.
            playback.SampleClock = 50e6;

            foreach (var item in tools)
            {
                // Each item's Execute yields coroutine results, which are run here synchronously
                // and in order.
                foreach (var result in item.Execute())
                {
                    result.Execute(new CoroutineExecutionContext());
                }
            }

            Assert.True(workspace.Application.MatlabModel.Service().Started);
            // The first dialog shown is the progress dialog of the first Tools item, and the
            // second is the calibration dialog.
            Assert.Equal("Start MATLAB", ((ProgressViewModel)dialogs.Shown[0]).DisplayName);
            Assert.IsType<CalibrationViewModel>(dialogs.Shown[1]);
            Assert.Equal(50e6, playback.CalibrationModel.SampleRate);
        }
    }
}
