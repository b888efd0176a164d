using System.Linq;
using System.Windows;
using System.Windows.Controls;

using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// The job store window (LantavoClientJobStoreViewModel), opened by LantavoLoadStoredJobReceiver:
    /// the stored jobs, removed or reopened into the job creator. The jobs selected in the list are
    /// the view model's selection.
    /// </summary>
    public partial class LantavoJobStoreWindow : Window
    {
        public LantavoJobStoreWindow()
        {
            InitializeComponent();
        }

        private void LstJobs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (this.DataContext as LantavoClientJobCollectionViewModelBase)?.SetSelectedItems(this.lstJobs.SelectedItems.Cast<ILantavoJobMonitorListItem>().ToList());
        }
    }
}
