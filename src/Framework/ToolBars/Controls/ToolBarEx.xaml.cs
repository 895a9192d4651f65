using System.Windows.Controls;

namespace SignalStudio.Framework.ToolBars.Controls
{
    /// <summary>
    /// A toolbar that shows an <see cref="IToolBar"/> given as its ItemsSource.
    /// </summary>
    public partial class ToolBarEx : ToolBar
    {
        public ToolBarEx()
        {
            InitializeComponent();
        }
    }
}
