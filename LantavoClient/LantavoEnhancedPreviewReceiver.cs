using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Receiver of LantavoEnhancedPreviewVisibilityMessageObject, which the job creator's enhanced
    /// preview command sends: shows (or hides) the preview its specifier names, a pane of the main
    /// window (LantavoClientJobCreatorViewModel.EnhancedPreviewSpecifier is the preview pane), as the
    /// ribbon's pane toggles do. Registered by LantavoClientApplication.RegisterReceivers.
    /// </summary>
    public sealed class LantavoEnhancedPreviewReceiver
    {
        public LantavoEnhancedPreviewReceiver()
        {
            WeakReferenceMessenger.Default.Register<LantavoEnhancedPreviewReceiver, LantavoEnhancedPreviewVisibilityMessageObject>(this, (r, m) =>
                WeakReferenceMessenger.Default.Send(new LantavoContentPaneVisibilityMessageObject(m.Specifier, m.IsVisible)));
        }
    }
}
