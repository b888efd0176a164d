using System.Windows.Controls;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View of the printer status pane (LantavoHostPrinterViewModel): the host printer's name,
    /// state, toners and installed feeders, following the server's pushes.
    /// </summary>
    public partial class LantavoPrinterStatusControl : UserControl
    {
        public LantavoPrinterStatusControl()
        {
            InitializeComponent();
        }
    }
}
