/*
 * Code-behind for the envelope playback view; it only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SignalStudio.Hardware.EnvelopePlayback
{
    /// <summary>
    /// Interaction logic for SGEnvelopePlaybackView.xaml
    /// </summary>
    public partial class SGEnvelopePlaybackView : UserControl
    {
        public SGEnvelopePlaybackView()
        {
            InitializeComponent();
        }
    }
}
