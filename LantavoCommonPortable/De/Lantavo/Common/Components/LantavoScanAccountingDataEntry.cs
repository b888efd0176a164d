using System;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common.Components
{
    /// <summary>
    /// Accounting data entry for a scan.
    /// </summary>
    public class LantavoScanAccountingDataEntry : LantavoBaseAccountingDataEntry
    {
        /// <summary>
        /// The number of pages.
        /// </summary>
        public Int32 PageCount { get; set; }
        /// <summary>
        /// The name of the file that was created.
        /// </summary>
        public String FileName { get; set; }
        /// <summary>
        /// The mailbox group to which the file was sent.
        /// </summary>
        public LantavoMailboxGroup Destination { get; set; }
        /// <summary>
        /// The size of the file that was created.
        /// </summary>
        public Int64 FileSize { get; set; }
    }

}
