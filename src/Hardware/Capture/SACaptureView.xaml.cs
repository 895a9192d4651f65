using System.Windows.Controls;

namespace SignalStudio.Hardware.Capture
{
	/// <summary>
	/// Interaction logic for SACaptureView.xaml
	/// </summary>
	public partial class SACaptureView : UserControl
	{
		/// <summary>
		/// Menu items are named after CaptureToFile and CaptureToMatlab so the convention can bind
		/// them.
		/// </summary>
		public SACaptureView()
		{
			InitializeComponent();
		}
	}
}
