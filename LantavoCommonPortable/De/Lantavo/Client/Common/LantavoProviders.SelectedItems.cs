using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    // Member the WPF client (018) uses on the providers: the one selection of the job creator the views share.
    public sealed partial class LantavoProviders
    {
        public LantavoJobSelectedItemsHolder2 SelectedItemsHolder2 { get; set; } = new LantavoJobSelectedItemsHolder2();
    }
}
