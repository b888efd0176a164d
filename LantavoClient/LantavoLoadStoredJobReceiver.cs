using System.Windows;

using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Receiver of LantavoLoadStoredJobMessageObject, which the job creator sends to load a stored
    /// job: opens the job store (LantavoJobStoreWindow with LantavoClientJobStoreViewModel) as a
    /// dialog of the main window. Registered by LantavoClientApplication.RegisterReceivers.
    /// </summary>
    public sealed class LantavoLoadStoredJobReceiver
    {
        public LantavoLoadStoredJobReceiver()
        {
            WeakReferenceMessenger.Default.Register<LantavoLoadStoredJobReceiver, LantavoLoadStoredJobMessageObject>(this, (r, m) => r.OpenJobStore());
        }

        private void OpenJobStore()
        {
            LantavoClientJobStoreViewModel viewModel = LantavoClientApplication.GetViewModel<LantavoClientJobStoreViewModel>();
            try
            {
                LantavoJobStoreWindow window = new LantavoJobStoreWindow
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = viewModel
                };
                window.ShowDialog();
            }
            finally
            {
                LantavoClientApplication.ReleaseViewModel(viewModel);
            }
        }
    }
}
