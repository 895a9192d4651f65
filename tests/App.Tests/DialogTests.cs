using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using SignalStudio;
using SignalStudio.Controls;
using SignalStudio.Engine;
using SignalStudio.Framework;
using SignalStudio.Hardware.Playback;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Stands for the window manager and the user before it: a progress dialog runs until its work
    /// is done; any other dialog is answered by Answer. The message boxes are made here too.
    /// </summary>
    internal sealed class Dialogs : IWindowManager
    {
        public readonly List<object> Shown = new List<object>();

        public Func<object, bool?> Answer = x => true;

        public static Dialogs Install()
        {
            var dialogs = new Dialogs();
            IoC.GetInstance = (type, key) => type == typeof(IWindowManager) ? dialogs
                : type == typeof(Func<IMessageBox>) ? (Func<IMessageBox>)(() => new MessageBoxViewModel())
                : (object)null;
            return dialogs;
        }

        public Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            Shown.Add(rootModel);
            var progress = rootModel as ProgressViewModel;
            if (progress == null)
            {
                return Task.FromResult(Answer(rootModel));
            }

            ((IActivate)progress).ActivateAsync(CancellationToken.None).Wait();
            Assert.True(SpinWait.SpinUntil(() => progress.Completed, 20000));
            return Task.FromResult<bool?>(true);
        }

        public Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null) => throw new NotSupportedException();
    }

    [Collection("Instruments")]
    public class DialogTests
    {
        private readonly InstrumentFixture f;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dialog tests");

        public DialogTests(InstrumentFixture fixture)
        {
            f = fixture;
            Directory.CreateDirectory(folder);
        }

        private SGPlaybackModel Playback()
        {
            var model = new SGPlaybackModel();
            ModelLog.Host(model);
            model.SignalGeneratorModel.Address = f.SG;
            using (var sg = new SignalGenerator(f.SG))
            {
                sg.Send("*RST");
            }

            return model;
        }

        private string[] Generator(string name)
        {
            using (var sg = new SignalGenerator(f.SG))
            {
                var stored = name == null ? new Complex[0] : WaveformFile.Read(sg.QueryBlock(":MMEMory:DATA? \"SWFM1:" + name + "\"")).IQ;
                return new[] { sg.Query(":RADio:ARB:WAVeform?"), sg.Query(":RADio:ARB?"), stored.Length.ToString() };
            }
        }

        [Theory]
        [InlineData("a.wfm")]
        [InlineData("a.mat")]
        [InlineData("a.txt")]
        [InlineData("a.csv")]
        [InlineData("a.bin")]
        [InlineData("I.txt", "Q.txt")]
        [InlineData("a.mat", "Q.txt")]
        [InlineData("a.xyz")]
        public void DownloadOfFilesLandsOnTheGeneratorUnderTheClippedName(params string[] names)
        {
            var iq = InstrumentFixture.Tones(false);
            var paths = names.Select(x => Path.Combine(folder, "my long tone file name " + x)).ToArray();
            var ext = Path.GetExtension(paths[0]);
            if (paths.Length == 2 && ext == ".txt")
            {
                new IQTwoTextFiles(string.Join(",", paths)).WriteComplex64(iq);
            }
            else if (ext == ".wfm")
            {
                WaveformFile.Write(paths[0], iq, new byte[iq.Length], InstrumentFixture.SampleRate);
            }
            else
            {
                IQFile file = ext == ".mat" ? new IQMatlabFile(paths[0]) : ext == ".bin" ? new IQUserFile(paths[0]) : (IQFile)new IQTextFile(paths[0]);
                file.WriteComplex64(iq);
            }

            var model = Playback();
            new PlaybackViewModel(model).DoDownloadIQFile(paths);

            Assert.Equal(ext == ".xyz" ? new[] { "\"\"", "0", "0" } : new[] { "\"SWFM1:my_long_tone_file_name\"", "1", "2000" },
                Generator(ext == ".xyz" ? null : "my_long_tone_file_name"));
        }
    }
}
