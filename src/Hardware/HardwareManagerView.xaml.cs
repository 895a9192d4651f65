/*
 * Code-behind for the hardware manager view; it only loads the layout defined in XAML.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace SignalStudio.Hardware
{
    /// <summary>
    /// Interaction logic for HardwareManagerView.xaml
    /// </summary>
    public partial class HardwareManagerView : UserControl
    {
        public HardwareManagerView()
        {
            InitializeComponent();
        }
    }
}
