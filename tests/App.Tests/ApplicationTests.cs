/*
 * Exercises the composed application end to end. Compose builds a MEF container from the program's
 * assembly, keeping only the types whose members can be reflected without load errors. It then
 * returns the manager held by the exported application provider. Each test composes its own
 * manager and drives it through selection, nested edit scopes, save, recall and reset, local
 * settings and the MatlabModel start-up. Playback casts the selected playback item, so every test
 * that uses it relies on the generator model being the selected playback item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using MatlabStandIn;
using SignalStudio;
using SignalStudio.Engine;
using SignalStudio.Hardware.Capture;
using SignalStudio.Hardware.Playback;
using Xunit;

namespace App.Tests
{
    public class ApplicationTests
    {
        /// <summary>
        /// The application manager as the program composes it from its own assembly: from its
        /// types but those Mono cannot reflect on for naming WPF types (on which AssemblyCatalog
        /// throws here).
        /// </summary>
        public static ApplicationManager Compose()
        {
            // GetExportedValue throws when the catalog yields no IApplicationProvider export or
            // more than one, so a provider type dropped by Reflects fails here.
            return Container().GetExportedValue<IApplicationProvider>().ApplicationManager;
        }

        /// <summary>
        /// The container that composes the program's parts, as Compose uses it.
        /// </summary>
        public static CompositionContainer Container()
        {
            Type[] types;
            try
            {
                // GetTypes throws ReflectionTypeLoadException as soon as any type in the assembly
                // cannot be loaded.
                types = typeof(ApplicationManager).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // The exception still carries the types that did load, with null in the slots of
                // those that failed. Dropping the nulls keeps the loadable types instead of losing
                // the whole catalog.
                types = ex.Types.Where(x => x != null).ToArray();
            }

            // Each call builds a new container, so each Compose gets new part instances and no
            // tests share parts.
            return new CompositionContainer(new TypeCatalog(types.Where(Reflects)));
        }

        /// <summary>
        /// Forces reflection over properties, fields, constructor parameters and method attributes,
        /// including non-public and static members, so that a missing type shows up here. Only
        /// FileNotFoundException and TypeLoadException are caught; any other exception still
        /// propagates out of Container.
        /// </summary>
        private static bool Reflects(Type type)
        {
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            try
            {
                type.GetProperties(all).ToList();
                type.GetFields(all).ToList();
                type.GetConstructors(all).SelectMany(x => x.GetParameters()).ToList();
                // Select is lazy, so ToList is what makes IsDefined run for each method; a load
                // failure during that check is caught below.
                type.GetMethods(all).Select(x => x.IsDefined(typeof(ExportAttribute), false)).ToList();
                return true;
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is TypeLoadException)
            {
                // A false result only drops this type from the catalog; composition goes on with
                // the rest.
                return false;
            }
        }

        /// <summary>
        /// A direct cast, so a different selected playback type throws InvalidCastException and a
        /// null selection gives null.
        /// </summary>
        private static SGPlaybackModel Playback(ApplicationManager manager) => (SGPlaybackModel)manager.SelectedApplication.PlaybackManager.SelectedItem;

        [Fact]
        public void TheCatalogYieldsTheApplicationWithThreeHardwareManagersAndItsServices()
        {
            var manager = Compose();
            // Assert.Single fails on zero or several applications and returns the one application
            // for the checks below.
            var application = Assert.Single(manager.Applications);
            Assert.Same(application, manager.SelectedApplication);

            Assert.IsType<SACaptureModel>(Assert.Single(application.CaptureManager.GetItems()));
            Assert.IsType<SGPlaybackModel>(Assert.Single(application.PlaybackManager.GetItems()));
            // The order matters here, because the first envelope item is the one expected to be
            // selected by default.
            Assert.Equal(new[] { "Arbitrary Waveform Generator", "Signal Generator" }, application.EnvelopePlaybackManager.GetItems().Select(x => x.DisplayName));
            foreach (var hardware in new[] { application.CaptureManager, application.PlaybackManager, application.EnvelopePlaybackManager })
            {
                // Exactly one item per manager is selected and it is the first; later tests start
                // from this default before calling Select.
                Assert.Same(hardware.GetItems().First(), Assert.Single(hardware.GetItems(), x => x.Selected));
                // Ancestor walks up from the item to the owning application, showing that the
                // items are parented under it.
                Assert.Same(application, hardware.GetItems().First().Ancestor<ApplicationBase>());
            }

            // Services: the application's own, found from its models, and the manager's.
            Assert.Same(application.Log, application.MatlabModel.Get<Log>());
            Assert.NotNull(Playback(manager).Get<ExportServiceBase>());
            // The model's service and the one the manager resolves must be the same instance, not
            // two copies.
            Assert.Same(application.MatlabModel.Service(), manager.Get<MatlabServiceBase>());
            // IsAssignableFrom also fails on null, so this also checks that the service is
            // present.
            Assert.IsAssignableFrom<InstrumentService>(Playback(manager).Get<InstrumentService>());
        }

        [Fact]
        public void SelectClearsTheOtherItemsFirstAndIgnoresAnUnknownName()
        {
            var manager = Compose();
            var envelope = manager.SelectedApplication.EnvelopePlaybackManager;
            var raised = new List<string>();
            foreach (var item in envelope.GetItems())
            {
                // Records Name rather than DisplayName, together with Selected as it reads when
                // the event fires. The order of the entries therefore shows the order in which
                // Select clears and sets items.
                item.PropertyChanged += (s, e) => raised.Add(((HardwareModel)s).Name + " " + e.PropertyName + " " + ((HardwareModel)s).Selected);
            }

            envelope.Select("Signal Generator");
            // An unknown display name raises no events and leaves the earlier selection in place.
            envelope.Select("No Such Generator");

            // The default-selected first item is cleared before the second is set, and the second
            // call adds nothing.
            Assert.Equal(new[] { "ArbitraryWaveformGenerator Selected False", "SignalGenerator Selected True" }, raised);
            Assert.Equal("Signal Generator", envelope.SelectedItem.DisplayName);
        }

        [Fact]
        public void AnOpenEditMakesTheApplicationRunningAndTheManagerBusy()
        {
            var manager = Compose();
            var raised = new List<string>();
            // IsBusy is read when the event is raised, so each entry shows the value after that
            // change.
            manager.PropertyChanged += (s, e) => raised.Add(e.PropertyName + " " + manager.IsBusy);
            var model = Playback(manager);

            // Edit scopes nest: the outer scope is on the playback model and the inner one is on
            // its generator model.
            using (model.BeginEdit())
            {
                using (model.SignalGeneratorModel.BeginEdit())
                {
                    Assert.True(manager.IsBusy);
                }

                // Disposing the inner scope leaves the application Running while the outer scope
                // is still open.
                Assert.Equal(ApplicationState.Running, manager.SelectedApplication.ApplicationState);
            }

            Assert.Equal(ApplicationState.Stopped, manager.SelectedApplication.ApplicationState);
            // There are exactly two events for two nested scopes, so a nested BeginEdit neither
            // raises IsBusy again nor raises any other manager property.
            Assert.Equal(new[] { "IsBusy True", "IsBusy False" }, raised);
        }

        [Fact]
        public void RecallBringsBackWhatSaveWroteButNotTheConnectionState()
        {
            var manager = Compose();
            var playback = Playback(manager);
            var envelope = manager.SelectedApplication.EnvelopePlaybackManager;
            var file = Path.GetTempFileName();
            try
            {
                // The extra 0.1 Hz checks that Save and Recall keep the frequency to full
                // precision, not rounded to whole hertz.
                playback.Frequency = 2.5e9 + 0.1;
                playback.SignalGeneratorModel.MarkerRoutingPulse = MarkerRouting.Marker3;
                playback.MirrorSpectrumEnabledSetting.Value = true;
                playback.CalibrationModel.FileName = "cal.txt";
                envelope.Select("Signal Generator");
                // Set true just before Save, so the checks after Recall can show the flag is
                // neither written nor overwritten.
                playback.SignalGeneratorModel.IsConnected = true;
                manager.Save(file);

                // Every saved value is changed away from its saved state so Recall has to restore
                // it; the connection flag stays true.
                playback.Frequency = 1e9;
                playback.SignalGeneratorModel.MarkerRoutingPulse = MarkerRouting.Unconnected;
                playback.MirrorSpectrumEnabledSetting.Value = false;
                playback.CalibrationModel.FileName = string.Empty;
                envelope.Select("Arbitrary Waveform Generator");
                manager.Recall(file);

                Assert.Equal(2.5e9 + 0.1, playback.Frequency);
                Assert.Equal(MarkerRouting.Marker3, playback.SignalGeneratorModel.MarkerRoutingPulse);
                Assert.True(playback.MirrorSpectrumEnabled);
                Assert.Equal("cal.txt", playback.CalibrationModel.FileName);
                Assert.Equal("Signal Generator", envelope.SelectedItem.DisplayName);
                Assert.DoesNotContain("IsConnected", File.ReadAllText(file));
                Assert.True(playback.SignalGeneratorModel.IsConnected);

                // Reset restores the defaults, which are 1e9 Hz, an empty calibration file name,
                // mirror off and the first envelope generator, rather than the recalled values.
                manager.Reset();
                Assert.Equal(1e9, playback.Frequency);
                Assert.Equal(string.Empty, playback.CalibrationModel.FileName);
                Assert.False(playback.MirrorSpectrumEnabled);
                Assert.Equal("Arbitrary Waveform Generator", envelope.SelectedItem.DisplayName);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The inputs are a comma-separated table, XML with a different root, and a document shaped
        /// like a settings file. The last sets MirrorSpectrumEnabled before its nested frequency
        /// entry, so the check below shows that a rejected file applies nothing, not even its
        /// earlier entries.
        /// </summary>
        [Theory]
        [InlineData("Frequency,Magnitude\n1,0\n")]
        [InlineData("<Waveform><Setting Name=\"MirrorSpectrumEnabled\">True</Setting></Waveform>")]
        [InlineData("<Settings><Application Name=\"Application\"><HardwareManager Name=\"Playback\"><Model Name=\"RFSignalGenerator\">"
            + "<Setting Name=\"MirrorSpectrumEnabled\">True</Setting>"
            + "<Setting Name=\"SignalGeneratorModel\"><Setting Name=\"Frequency\">2 GHz</Setting></Setting>"
            + "</Model></HardwareManager></Application></Settings>")]
        public void AFileThatIsNotASettingsFileFailsAndChangesNothing(string text)
        {
            var manager = Compose();
            var playback = Playback(manager);
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, text);
                // Each input must fail as InvalidFileException specifically, not as a parse or IO
                // exception.
                Assert.Throws<InvalidFileException>(() => manager.Recall(file));
                Assert.False(playback.MirrorSpectrumEnabled);
                Assert.Equal(1e9, playback.Frequency);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AConnectedModelsAddressesAreSavedAndBecomeTheDefaultsTheyAreLoadedInto()
        {
            var playback = Playback(Compose());
            var localSettings = playback.Get<LocalSettings>();
            // A fresh path that does not exist yet; UpdateLocalSettings writes it through the
            // FileName set below.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                localSettings.FileName = file;
                localSettings.MatlabStartupDiretory = "matlab";
                playback.SignalGeneratorModel.Address = "TCPIP0::127.0.0.1::5025::SOCKET";
                // Writes the startup directory and the generator address to
                // LocalSettings.FileName, which Load then reads back.
                playback.UpdateLocalSettings();

                var loaded = LocalSettings.Load(file);
                // A separately composed playback shows that the saved address carries over into a
                // new application.
                var other = Playback(Compose());
                loaded.ApplyAddresses(other);
                // Clearing the address and then resetting shows that the applied address became
                // the default a reset restores, not just the current value.
                other.SignalGeneratorModel.Address = string.Empty;
                other.ResetSettings();

                Assert.Equal("matlab", loaded.MatlabStartupDiretory);
                Assert.Equal("TCPIP0::127.0.0.1::5025::SOCKET", other.SignalGeneratorModel.Address);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MatlabModelStartsInTheStartupFolderAndQuitsWhenCancelledMeanwhile(bool cancel)
        {
            Assert.NotNull(typeof(AutomationServer).Assembly);
            var application = Compose().SelectedApplication;
            // The full temp path without a trailing separator, which is the form the pwd result is
            // compared against.
            var folder = Path.GetFullPath(Path.GetTempPath()).TrimEnd(Path.DirectorySeparatorChar);
            application.Get<LocalSettings>().MatlabStartupDiretory = folder;
            var matlab = application.MatlabModel;

            // Setting the flag before Start makes a cancel arrive during start-up.
            matlab.CancellationPending = cancel;
            matlab.Start();

            // A cancelled start leaves the service not started, and pwd then returns an empty
            // string.
            Assert.Equal(!cancel, matlab.Service().Started);
            Assert.Equal(cancel ? string.Empty : folder, matlab.Service().Invoke("pwd"));
            // Start clears the flag in both cases, so it does not carry over to a later Start.
            Assert.False(matlab.CancellationPending);
        }
    }
}
