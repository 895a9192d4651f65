/*
 * Captures complex samples through a CaptureModel and writes them either to a file or to a MATLAB
 * workspace variable. Both paths call DoCapture, which runs the capture behind a progress dialog
 * whose cancel button is hidden. The file path needs an already connected model. The MATLAB path
 * first tries to connect through CheckConnection.
 */
using System;
using Caliburn.Micro;
using SignalStudio.Controls;
using SignalStudio.Engine;
using SignalStudio.Framework.Results;
using SignalStudio.Hardware.Capture;

namespace SignalStudio.Hardware.Capture
{
	public class SACaptureViewModel : HardwareViewModel
	{
		public MatlabModel MatlabModel { get; private set; }

		public SACaptureViewModel(CaptureModel model, MatlabModel matlabModel)
			: base(model)
		{
			MatlabModel = matlabModel;
		}

		public void CaptureToFile()
		{
			// When not connected, this returns without a message or a connect attempt.
			if (Model.IsConnected == false)
				return;

			var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "MAT (*.mat)|*.mat|TXT (*.txt)|*.txt|CSV (*.csv)|*.csv" };
			// The capture runs only after a file name is chosen. The extension of that name picks
			// the writer; another extension takes the writer of the type chosen in the dialog.
			if (dialog.ShowDialog() == true)
			{
				var data = DoCapture();
				// A null capture writes nothing and creates no file.
				if (data == null)
					return;

				var fileName = dialog.FileName;

				IQFile iqFile = null;
				// Example: "iq.dat" saved with the first filter (FilterIndex is 1-based) gets the
				// MAT writer. The same name saved with the TXT or CSV filter gets the text writer.
				if (fileName.EndsWith(".mat", StringComparison.OrdinalIgnoreCase))
					iqFile = new IQMatlabFile( fileName );
				else if (fileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
					iqFile = new IQTextFile( fileName );
				else
					iqFile = dialog.FilterIndex == 1 ? (IQFile)new IQMatlabFile( fileName ) : new IQTextFile( fileName );

				iqFile.WriteComplex64( data );
			}
		}

		public void CaptureToMatlab()
		{
			if (!CheckConnection())
				return;

			var dialog = new VariableBrowserViewModel(MatlabModel) { PlayText = "Capture" };
			// The variable is chosen before capturing. The connection is checked again afterward
			// in case it dropped while the dialog was open.
			if (Loader.ShowDialog(dialog) == true)
			{
				var variableName = dialog.VariableName;

				if (Model.IsConnected == false)
					return;

				
				var data = DoCapture();
				// An empty array is also skipped here, unlike CaptureToFile, which skips only
				// null.
				if (data == null || data.Length == 0)
					return;

             	// Captured data is dropped without notice when the name is blank or the MATLAB
             	// service has not started.
             	if (!string.IsNullOrWhiteSpace(variableName)
                	&& MatlabModel.Service().Started)
             		MatlabModel.PutComplexArray(variableName, data);
			}
			
			
		}

		SignalStudio.Complex[] DoCapture()
		{
			SignalStudio.Complex[] data = null;
			// The closure assigns data, so this returns null if the Action never completed an
			// assignment. Model must be a CaptureModel, which the constructor guarantees.
			var vw = new ProgressViewModel
			{
				DisplayName = "Capture",
				Action = x => data = ((CaptureModel)Model).Capture(),
				CancelAction = x => { },
				CancelVisible = false
			};
			vw.Do(x => Loader.ShowDialog(x));
			return data;
		}
	}
}
