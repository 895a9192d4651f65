using System.Windows.Controls;

namespace SignalStudio.Framework.MainMenu
{
    /// <summary>
    /// Shows the main menu; its data context is the <see cref="IMenu"/>.
    /// </summary>
    public partial class MenuView : UserControl
    {
        public MenuView()
        {
            InitializeComponent();
        }
    }
}
