/*
 * Lists the complex MATLAB workspace variables that are row or column vectors of at least 60
 * elements, so the user can pick one in a modal dialog. When the MATLAB service is not running,
 * the constructor first starts it through a progress dialog. It then filters the variable names
 * through the service. The dialog closes with true from OK or a double-click and with false from
 * Cancel. Callers read VariableName afterwards, as the playback download path does.
 */
using Caliburn.Micro;
using SignalStudio.Framework.Results;
using SignalStudio.Hardware;
using System;
using System.Linq;
using System.Windows;

namespace SignalStudio.Controls
{
    public class VariableBrowserViewModel : Screen
    {
        public MatlabModel MatlabModel { get; private set; }
        public BindableCollection<string> Variables { get; private set; }

        /// <summary>
        /// Starts at -1, before any row is chosen.
        /// </summary>
        private int selectedVariableIndex = -1;

        public int SelectedVariableIndex
        {
            get { return selectedVariableIndex; }
            set
            {
                selectedVariableIndex = value;
                NotifyOfPropertyChange(() => SelectedVariableIndex);
            }
        }

        private string variableName = string.Empty;

        public string VariableName
        {
            get { return variableName; }
            set
            {
                // Null, empty or whitespace values are ignored, so the last real name is kept and
                // no change notification is raised.
                if (string.IsNullOrWhiteSpace(value))
                    return;

                variableName = value;
                NotifyOfPropertyChange(() => VariableName);
            }
        }

        public bool CanScroll
        {
            // True once the list holds more than ten names, e.g. 11.
            get { return Variables.Count > 10; }
        }

        /// <summary>
        /// Defaults to OK in the constructor; callers may replace it, as the playback download path
        /// sets it to Download.
        /// </summary>
        public string PlayText { get; set; }

        public VariableBrowserViewModel(MatlabModel matlabModel)
        {
            DisplayName = "MATLAB Variables";

            this.MatlabModel = matlabModel;

            PlayText = "OK";

            Variables = new BindableCollection<string>();

            Variables.CollectionChanged += (sender, e) =>
            {
                NotifyOfPropertyChange(() => CanScroll);
            };

            // StartMatlab shows a modal progress dialog, so Started is checked again afterwards:
            // the start may fail or be cancelled, and then the list stays empty.
            if (!this.MatlabModel.Service().Started)
            {
                StartMatlab();
            }

            if (this.MatlabModel.Service().Started)
            {
                try
                {
                    var names = this.MatlabModel.GetVariableNames();

                    // Keeps only names the service reports as complex whose size passes
                    // IsValidArray; any exception while querying is logged and the list stays
                    // empty.
                    Variables = new BindableCollection<string>(names.Where(x =>
                        this.MatlabModel.Service().IsComplex(x) && IsValidArray(this.MatlabModel.Service().SizeOfMatrix(x))));
                }
                catch (Exception ex)
                {
                    this.MatlabModel.Get<Log>().Error(ex);
                }
            }
        }

        /// <summary>
        /// Accepts a row or column vector of at least 60 elements: 1x1024 and 1024x1 pass, 2x100
        /// fails because neither dimension is 1, and 1x59 fails on length.
        /// </summary>
        private static bool IsValidArray(Tuple<long, long> tuple)
        {
            return Math.Min(tuple.Item1, tuple.Item2) == 1 && Math.Max(tuple.Item1, tuple.Item2) >= 60;
        }

        public void StartMatlab()
        {
            // Cancelling only sets CancellationPending on the model, and a failed start is logged
            // as a warning instead of being thrown.
            var vm = new ProgressViewModel
            {
                DisplayName = "Start MATLAB",
                Action = x => this.MatlabModel.Start(),
                CancelVisible = true,
                CancelAction = x => this.MatlabModel.CancellationPending = true,
                ExceptionAction = (x, e) => this.MatlabModel.Get<Log>().Warning("MATLAB cannot be started.")
            };

            NullChecks.Do(vm, vw =>
            {
                Framework.Results.Loader.ShowDialog(vw);
            });
        }

        /// <summary>
        /// OK and DoubleClick both close with a true result, which callers treat as a selection;
        /// Cancel closes with false.
        /// </summary>
        public void OK()
        {
            TryCloseAsync(true);
        }

        public void DoubleClick()
        {
            TryCloseAsync(true);
        }

        public void Cancel()
        {
            TryCloseAsync(false);
        }
    }
}
