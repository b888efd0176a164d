/*
 * Adds a plain settable flag, false by default, to the job items controller's private job info
 * class.
 */
namespace De.Lantavo.Client.Common.Controllers
{
    public partial class LantavoJobItemsController
    {
        private sealed partial class LantavoJobItemsControllerJobInfo
        {
            public bool SuppressFontsWarning { get; set; }
        }
    }
}
