/*
 * Code-behind for the about window that only loads its XAML layout.
 */
using System.Windows;

namespace SignalStudio.Help
{
    public partial class AboutBoxView : Window
    {
        public AboutBoxView()
        {
            InitializeComponent();
        }
    }
}
