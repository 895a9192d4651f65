/*
 * Code-behind for the TitledPropertyGridView user control, whose constructor only builds the
 * XAML-declared content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace SignalStudio.Controls
{
    /// <summary>
    /// TitledPropertyGridView.xaml 的交互逻辑
    /// </summary>
    public partial class TitledPropertyGridView : UserControl
    {
        public TitledPropertyGridView()
        {
            InitializeComponent();
        }
    }
}
