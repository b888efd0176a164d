using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Printer
{
    /// <summary>
    /// Provides state information about a print task.
    /// </summary>
    public class LantavoPrintTaskStateInfo
    {
        /// <summary>
        /// Gets the status of the print task.
        /// </summary>
        public LantavoPrinterJobStatusType Status { get; private set; }

        /// <summary>
        /// Gets the used paper width.
        /// </summary>
        public double UsedPaperWidth { get; private set; }

        /// <summary>
        /// Gets the used paper height.
        /// </summary>
        public double UsedPaperHeight { get; private set; }

        /// <summary>
        /// Gets the used area.
        /// </summary>
        public double UsedAreaSquareMeter { get; private set; } 

        /// <summary>
        /// Gets the used colorant usage unit.
        /// </summary>
        public LantavoCartridgeUnit ColorantUsageUnit { get; private set; }

         /// <summary>
        /// Gets the colorant usage.
        /// </summary>
        public Dictionary<LantavoColorantColor, double> ColorantUsage { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPrintTaskStateInfo"/> class.
        /// </summary>
        /// <param name="status">The status.</param>
        public LantavoPrintTaskStateInfo(LantavoPrinterJobStatusType status)
        {
            // The dictionary starts empty, and the usage values are read in millilitres unless
            // ColorantUsageUnit is changed.
            ColorantUsage = new Dictionary<LantavoColorantColor, double>();
            ColorantUsageUnit = LantavoCartridgeUnit.Ml;
            // Every usage figure starts at zero, so a task with no reported data shows no paper,
            // area or colorant use.
            UsedPaperWidth = 0;
            UsedPaperHeight = 0;
            Status = status;
            UsedAreaSquareMeter = 0;
        }
    }
}
