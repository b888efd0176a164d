using System.Windows.Controls;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View of the job information (LantavoClientJobInformationViewModel), shown with the job
    /// creator.
    /// </summary>
    public partial class LantavoJobInformationControl : UserControl
    {
        public LantavoJobInformationControl()
        {
            InitializeComponent();
        }
    }
}
