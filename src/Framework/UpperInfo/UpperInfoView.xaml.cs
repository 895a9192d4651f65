using System.Windows.Controls;

namespace SignalStudio.Framework.UpperInfo
{
    /// <summary>
    /// Shows <see cref="UpperInfoViewModel.Item"/>; the name convention binds the content control to it.
    /// </summary>
    public partial class UpperInfoView : UserControl
    {
        public UpperInfoView()
        {
            InitializeComponent();
        }
    }
}
