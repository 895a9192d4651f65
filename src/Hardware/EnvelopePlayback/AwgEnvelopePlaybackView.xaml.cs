using System.Windows.Controls;

namespace SignalStudio.Hardware.EnvelopePlayback
{
	/// <summary>
	/// Interaction logic for AwgEnvelopePlaybackView.xaml
	/// </summary>
	public partial class AwgEnvelopePlaybackView : UserControl
	{
		/// <summary>
		/// The ContentControl named PropertyGridViewModel shows the view model's property grid.
		/// </summary>
		public AwgEnvelopePlaybackView()
		{
			InitializeComponent();
		}
	}
}
