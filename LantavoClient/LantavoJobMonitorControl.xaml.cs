using System.Linq;
using System.Windows.Controls;

using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View of the job queue pane (LantavoClientJobMonitorViewModel): the pending jobs and a
    /// button per command. The jobs selected in the list are the view model's selection.
    /// </summary>
    public partial class LantavoJobMonitorControl : UserControl
    {
        public LantavoJobMonitorControl()
        {
            InitializeComponent();
        }

        private void LstJobs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (this.DataContext as LantavoClientJobCollectionViewModelBase)?.SetSelectedItems(this.lstJobs.SelectedItems.Cast<ILantavoJobMonitorListItem>().ToList());
        }
    }
}
