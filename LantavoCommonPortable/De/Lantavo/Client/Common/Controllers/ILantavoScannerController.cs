/*
 * Holds client-side scanner state: the active scanner among the available ones, the scan counter,
 * firmware, serial number, scan speed and start-button flag. Each of these is a get-only property
 * here and is changed through its matching Set method.
 */
using System.Collections.ObjectModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoScannerController : ILantavoController
    {
        LantavoScannerInfo ActiveScanner { get; }

        ObservableCollection<LantavoScannerInfo> AvailableScanners { get; }

        // Zur Berechnung des Thumbnailkoeffizienten bei den Medien

        LantavoScanCounter ScanCounter { get;  }

        string ScannerFirmware { get; }

        string ScannerSerialNumber { get; }

        void SetScanCounter(LantavoScanCounter scanCounter);

        void SetScannerFirmware(string firmwareVersion);

        void SetScannerSerialNumber(string serialNumber);

        void SetActiveScanner(LantavoScannerInfo newActiveScanner);

        // Zur Steuerung des Buttons, nachdem alle Felder ausgefüllt wurden (Cockpit-Lösung)

        bool StartButtonEnabled { get; }

        LantavoScanSpeed ScanSpeed { get; }

        /// <summary>
        /// Unlike the other setters, this one takes a store flag next to the new value.
        /// </summary>
        void SetScanSpeed(LantavoScanSpeed newScanSpeed, bool store);

        void SetStartButtonEnabled(bool newStartButtonEnabled);
    }
}
