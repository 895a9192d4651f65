/*
 * Code-behind for the calibration view; its constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace SignalStudio.Hardware.Calibration
{
    /// <summary>
    /// CalibrationView.xaml 的互動邏輯
    /// </summary>
    public partial class CalibrationView : UserControl
    {
        public CalibrationView()
        {
            InitializeComponent();
        }
    }
}
