/*
 * Sends waveforms to the playback instrument from two sources: files picked on disk and a complex
 * variable picked from the MATLAB workspace. Each entry point first checks the connection and
 * collects the user's choice in a dialog. It then runs the transfer inside a progress dialog
 * through DoDownload. Sources other than wfm are turned into a waveform, exported to a temporary
 * wfm file and handed to PlaybackModel.Download. Plain wfm files and MATLAB data without markers
 * go to the instrument more directly.
 */
using Microsoft.Win32;
using System;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Windows;

namespace SignalStudio.Hardware.Playback
{
    public class PlaybackViewModel : HardwareViewModel
    {
        public PlaybackModel PlaybackModel { get; private set; }

        public PlaybackViewModel(PlaybackModel model)
            : base(model)
        {
            // Model
            this.PlaybackModel = model;
        }

        public virtual void DownloadFile()
        {
            if (! CheckConnection()) return;

            var openFileDialog = new OpenFileDialog();

            openFileDialog.Multiselect = true;

            openFileDialog.Filter = "Signal Studio Waveform (*.wfm)|*.wfm|MAT (*.mat)|*.mat|TXT (*.txt)|*.txt|CSV (*.csv)|*.csv|BIN (*.bin)|*.bin";

            var result = openFileDialog.ShowDialog();

            // ShowDialog returns null or false when the user closes the dialog without choosing
            // files; only true continues.
            if (result ?? false)
            {
                var fileNames = openFileDialog.FileNames;

                DoDownload(() => DoDownloadIQFile(fileNames));
            }
        }

        public virtual void DownloadMatlabWaveform()
        {
            if (!CheckConnection()) return;

            // The MATLAB model belongs to the application that owns this playback model.
            var matlabModel = this.PlaybackModel.Ancestor<ApplicationBase>().MatlabModel;

            var vm = new Controls.VariableBrowserViewModel(matlabModel) { PlayText = "Download" };

            var result = Framework.Results.Loader.ShowDialog(vm);

            if (result ?? false)
            {
                // VariableName is read only after the browser closes with true.
                DoDownload(() => DoDownloadMatlabWaveform(vm.VariableName));
            }
        }

        private void DoDownload(Action action)
        {
            // The transfer cannot be cancelled from this dialog, and any exception it throws is
            // logged as an error rather than rethrown.
            var vm = new Controls.ProgressViewModel
            {
                DisplayName = "Download",
                Action = x => action(),
                CancelAction = x => { },
                CancelVisible = false,
                ExceptionAction = (sender, ex) =>
                {
                    this.PlaybackModel.Get<Log>().Error(ex);
                }
            };

            NullChecks.Do(vm, vw =>
            {
                Framework.Results.Loader.ShowDialog(vw);
            });
        }

        public virtual void DoDownloadIQFile(string[] fileNames)
        {
            Engine.WaveformReader reader = null;

            var fileName = string.Empty;

            // With two or more names, all of them go to IQTwoTextFiles only when the first is .txt
            // or .csv. Otherwise the reader stays null and the first name is handled as a single
            // file below, e.g. a.mat plus b.mat reads only a.mat.
            if (fileNames.Length >= 2) // two text files
            {
                fileName = fileNames[0];

                if (fileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                {
                    reader = new Engine.UserDefinedFileReader(new Engine.IQTwoTextFiles(fileNames.Join(",")), this.PlaybackModel.SampleClock);
                }
            }
            else //one file
            {
                fileName = fileNames[0];
            }

            if (reader == null) // for not IQTwoTextFiles
            {
                // Extension matching ignores case. Any extension not listed here, including .wfm,
                // leaves the reader null.
                if (fileName.EndsWith(".mat", StringComparison.OrdinalIgnoreCase))
                {
                    reader = new Engine.UserDefinedFileReader(new Engine.IQMatlabFile(fileName, ""), this.PlaybackModel.SampleClock);
                }
                else if (fileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                {
                    reader = new Engine.UserDefinedFileReader(new Engine.IQTextFile(fileName), this.PlaybackModel.SampleClock);
                }
                else if (fileName.EndsWith(".bin", StringComparison.OrdinalIgnoreCase))
                {
                    reader = new Engine.UserDefinedFileReader(new Engine.IQUserFile(fileName), this.PlaybackModel.SampleClock);
                }
            }

            // The instrument name comes from the first file's base name with spaces turned into
            // underscores before Clip(22), e.g. "My Tone.csv" gives "My_Tone".
            var instrumentFileName = Path.GetFileNameWithoutExtension(Path.GetFileName(fileName)).Replace(' ', '_').Clip(22);

            // wfm files are sent as they are. A file whose extension matched no reader is not
            // downloaded, and nothing is reported.
            if (fileName.EndsWith(".wfm", StringComparison.OrdinalIgnoreCase)) //wfm file
            {
                this.PlaybackModel.Download(fileName, instrumentFileName);
            }
            else if (reader != null) //other file
            {
                // Reads the file into a waveform, writes it to a temporary wfm file using the
                // model's export service, and downloads that file under the derived name.
                var process = reader.Go();
                var waveform = process.Output;

                waveform.UpdateExportService(this.PlaybackModel.Get<ExportServiceBase>());

                var wfmFileName = waveform.ExportToTempFile("IQWaveform");

                this.PlaybackModel.Download(wfmFileName, instrumentFileName);
            }
        }

        public virtual void DoDownloadMatlabWaveform(string variableName)
        {
            var application = this.PlaybackModel.Ancestor<ApplicationBase>();

            if (application == null)
            {
                return;
            }

            var matlabModel = application.MatlabModel;

            var data = matlabModel.GetComplexArray(variableName);

            // Null data or fewer than 60 samples is skipped silently; the browser lists only
            // vectors of at least that length.
            if (data != null && data.Length >= 60)
            {
                byte[] markers = null;

                // Markers, if any, live in a companion variable, e.g. iq_marker for iq.
                var markerVariableName = variableName + "_marker";

                var variableNames = matlabModel.GetVariableNames();

                if (variableNames.Contains(markerVariableName))
                {
                    // Float markers are cast element by element, so fractions are dropped: 1.7
                    // becomes 1. A marker variable of any other type is ignored, and the waveform
                    // goes without markers.
                    if (matlabModel.Service().IsFloat(markerVariableName))
                    {
                        var doubles = matlabModel.Service().GetDoubleArray(markerVariableName);

                        markers = new byte[doubles.Length];

                        for (int i = 0; i < doubles.Length; i++)
                        {
                            markers[i] = (byte)doubles[i];
                        }
                    }
                    else if (matlabModel.Service().IsByte(markerVariableName))
                    {
                        markers = matlabModel.Service().GetByteArray(markerVariableName);
                    }
                }

                // The MATLAB variable name is used as the instrument file name on both paths.
                if (markers == null) //there is no marker
                {
                    this.PlaybackModel.Download(data, variableName);
                }
                else //with marker
                {
                    // With markers, the samples and markers are wrapped in a waveform and sent as
                    // a temporary wfm file, as on the file path.
                    var waveform = new SmallWaveform64(data, markers);

                    waveform.UpdateExportService(this.PlaybackModel.Get<ExportServiceBase>());

                    var wfmFileName = waveform.ExportToTempFile("IQWaveform");

                    this.PlaybackModel.Download(wfmFileName, variableName);
                }
            }
        }
    }
}
