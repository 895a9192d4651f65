/*
 * Window that shows license text loaded from an RTF file and closes from its button.
 */
using System.IO;
using System.Windows;
using System.Windows.Documents;

namespace SignalStudio.Help
{
    public partial class SoftwareLicenseView : Window
    {
        public SoftwareLicenseView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the RTF file into the rich text box, replacing its content; a missing file leaves
        /// the document unchanged. It returns the window so the call can be chained.
        /// </summary>
        public SoftwareLicenseView SetText(string rtfFile)
        {
            if (File.Exists(rtfFile))
            {
                var textRange = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);

                using (var fileStream = new FileStream(rtfFile, FileMode.Open, FileAccess.Read))
                {
                    textRange.Load(fileStream, DataFormats.Rtf);
                }
            }

            return this;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
