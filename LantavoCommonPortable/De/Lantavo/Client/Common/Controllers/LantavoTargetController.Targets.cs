using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// The printable size on a target.
    /// </summary>
    public partial class LantavoTargetController
    {
        /// <summary>
        /// The size of the chosen feeder media size, or the printer's maximum size when none is
        /// chosen; less the printer margins when the job crops on them. Null for an unknown target.
        /// </summary>
        public LantavoMillimeterSize GetMaximumSize(long targetId, LantavoMediaIdentifier mediaIdentifier, int feederMediaSizeId, LantavoFeederType feederType, bool doCropOnPrinterMargins)
        {
            if (!(GetTargetById(targetId) is LantavoInstalledPrinter printer) || printer.MaximumSize == null)
            {
                return null;
            }

            var feederMediaSize = feederMediaSizeId < 0 ? null : printer.GetPossibleSizes(feederType)?.FirstOrDefault(x => x.Id == feederMediaSizeId);
            var size = feederMediaSize != null
                ? new LantavoMillimeterSize(feederMediaSize.Width, feederMediaSize.Height)
                : new LantavoMillimeterSize(printer.MaximumSize.X, printer.MaximumSize.Y);

            if (doCropOnPrinterMargins && printer.Margins != null)
            {
                size.Width -= printer.Margins.Left + printer.Margins.Right;
                size.Height -= printer.Margins.Top + printer.Margins.Bottom;
            }
            return size;
        }
    }
}
