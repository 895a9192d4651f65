using System.Windows;

namespace SignalStudio.Framework.Shell
{
    /// <summary>
    /// The main window: the menu, the toolbars, the upper information area and the active workspace.
    /// </summary>
    public partial class ShellView : Window
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
