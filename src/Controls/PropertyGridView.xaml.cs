using System.Windows.Controls;

namespace SignalStudio.Controls
{
    /// <summary>
    /// Shows the rows of a PropertyGridViewModel: a name and an editor each, chosen by the row's
    /// Editor.
    /// </summary>
    public partial class PropertyGridView : UserControl
    {
        public PropertyGridView()
        {
            InitializeComponent();
        }
    }
}
