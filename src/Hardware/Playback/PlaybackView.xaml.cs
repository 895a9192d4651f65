/*
 * Code-behind that only loads the XAML layout of the playback view.
 */
using System.Windows.Controls;

namespace SignalStudio.Hardware.Playback
{
    public partial class PlaybackView : UserControl
    {
        public PlaybackView()
        {
            InitializeComponent();
        }
    }
}
