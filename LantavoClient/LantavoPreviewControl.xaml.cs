using System.Windows.Controls;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View of the preview pane: the page preview (018's LantavoUnitaryJobPagePreviewControl with
    /// LantavoUnitaryJobPagePreviewViewModel) and below it the roll preview
    /// (LantavoRollPreviewViewModel).
    /// </summary>
    public partial class LantavoPreviewControl : UserControl
    {
        private LantavoUnitaryJobPagePreviewViewModel _pagePreviewViewModel;
        private LantavoRollPreviewViewModel _rollPreviewViewModel;

        public LantavoPreviewControl()
        {
            InitializeComponent();
        }

        /// <summary>Takes the view models from the composed client; the main window calls it.</summary>
        public void Initialize()
        {
            this.DataContext = _pagePreviewViewModel = LantavoClientApplication.GetViewModel<LantavoUnitaryJobPagePreviewViewModel>();
            this.pnlRollPreview.DataContext = _rollPreviewViewModel = LantavoClientApplication.GetViewModel<LantavoRollPreviewViewModel>();
        }

        /// <summary>Releases the view models when the main window has closed.</summary>
        public void Release()
        {
            LantavoClientApplication.ReleaseViewModel(_pagePreviewViewModel);
            LantavoClientApplication.ReleaseViewModel(_rollPreviewViewModel);
        }
    }
}
