using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;
using SignalStudio.Controls;
using SignalStudio.Framework.MainMenu;
using SignalStudio.Framework.Results;
using SignalStudio.Hardware.Calibration;
using MenuItem = SignalStudio.Framework.MainMenu.Models.MenuItem;

namespace SignalStudio.Hardware
{
    /// <summary>
    /// The workspace of the application, shown first: its hardware managers side by side. It puts
    /// the start of MATLAB and the calibration of the selected generator under the Tools menu.
    /// </summary>
    [Export(typeof(IWorkspace))]
    public class HardwareWorkspace : IWorkspace
    {
        private readonly HardwareWorkspaceViewModel content;

        [ImportingConstructor]
        public HardwareWorkspace(IApplicationProvider applicationProvider, IMenu menu)
        {
            Application = applicationProvider.ApplicationManager.Applications.First();
            DisplayName = Application.DisplayName;
            content = new HardwareWorkspaceViewModel(Application);

            var tools = menu.All.First(x => x.Name == "Tools") as MenuItem;
            tools.Add(
                new MenuItem("Start MATLAB").WithSync(StartMatlab),
                new MenuItem("Calibration").WithSync(Calibrate));
        }

        public string DisplayName { get; set; }

        public bool IsDefault => true;

        public int Sequence => 0;

        public IScreen Content => content;

        public ApplicationBase Application { get; private set; }

        public void Reset()
        {
            content.Reset();
        }

        /// <summary>
        /// Starts MATLAB in a progress dialog whose cancel quits it again; a failure is a warning
        /// in the log.
        /// </summary>
        public void StartMatlab()
        {
            var matlabModel = Application.MatlabModel;
            Loader.ShowDialog(new ProgressViewModel
            {
                DisplayName = "Start MATLAB",
                Action = x => matlabModel.Start(),
                CancelVisible = true,
                CancelAction = x => matlabModel.CancellationPending = true,
                ExceptionAction = (x, e) => matlabModel.Get<Log>().Warning("MATLAB cannot be started.")
            });
        }

        /// <summary>
        /// The calibration dialog over the selected playback and capture models.
        /// </summary>
        public void Calibrate()
        {
            var playbackModel = Application.PlaybackManager.SelectedItem as PlaybackModel;
            var captureModel = Application.CaptureManager.SelectedItem as CaptureModel;
            if (playbackModel != null && captureModel != null)
            {
                Loader.ShowDialog(new CalibrationViewModel(playbackModel, captureModel));
            }
        }
    }
}
