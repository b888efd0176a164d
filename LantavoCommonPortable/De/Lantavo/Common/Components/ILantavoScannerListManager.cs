/*
 * Declares the contract for a one-time initialized source of the available scanner descriptions.
 */
using System.Collections.Generic;

using De.Lantavo.Common.Model;

namespace De.Lantavo.Common.Components
{
    public interface ILantavoScannerListManager
    {
        IEnumerable<LantavoScannerInfo> AvailableScanners { get; }
        bool Initialized { get; }

        void Initialize(string sourceDirectory);
    }
}
