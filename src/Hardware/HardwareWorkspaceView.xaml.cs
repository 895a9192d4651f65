using System.Windows.Controls;

namespace SignalStudio.Hardware
{
    /// <summary>
    /// The managers of the workspace side by side; Caliburn.Micro shows each Items entry through
    /// its HardwareManagerView.
    /// </summary>
    public partial class HardwareWorkspaceView : UserControl
    {
        public HardwareWorkspaceView()
        {
            InitializeComponent();
        }
    }
}
