using Ninject;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Handles jobs of several files for the HostPrinter (e.g. the calibration sheets of the profiling
    /// wizard). Target, colour, media and print mode are applied to every file as the single-file
    /// handler for the HostPrinter does; the files are taken from FileNames.
    /// </summary>
    public class LantavoMultiFileJobHandlerForHostPrinter : LantavoSingleFileJobHandlerForHostPrinter
    {
        [Inject]
        public LantavoMultiFileJobHandlerForHostPrinter(ILantavoTargetController targetController, ILantavoJobItemsController jobItemsController, ILantavoAuthenticationProvider authenticationProvider, ILantavoMediaInfoSubsetProvider mediaInfoSubsetProvider)
            : base(targetController, jobItemsController, authenticationProvider, mediaInfoSubsetProvider)
        {
        }
    }
}
