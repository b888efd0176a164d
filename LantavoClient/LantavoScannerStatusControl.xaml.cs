using System.Windows.Controls;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View of the scanner status pane (ILantavoScannerController): the active scanner, its serial
    /// number, firmware and scan counter, following their changes.
    /// </summary>
    public partial class LantavoScannerStatusControl : UserControl
    {
        public LantavoScannerStatusControl()
        {
            InitializeComponent();
        }
    }
}
