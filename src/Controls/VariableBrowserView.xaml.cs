/*
 * Code-behind that only loads the XAML layout of the variable browser view.
 */
using System.Windows.Controls;

namespace SignalStudio.Controls
{
    public partial class VariableBrowserView : UserControl
    {
        public VariableBrowserView()
        {
            InitializeComponent();
        }
    }
}
