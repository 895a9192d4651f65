using System.Windows.Controls;

namespace SignalStudio.Framework
{
    /// <summary>
    /// Shows a <see cref="MessageBoxViewModel"/>; the name convention joins the message text and
    /// the buttons to it.
    /// </summary>
    public partial class MessageBoxView : UserControl
    {
        public MessageBoxView()
        {
            InitializeComponent();
        }
    }
}
