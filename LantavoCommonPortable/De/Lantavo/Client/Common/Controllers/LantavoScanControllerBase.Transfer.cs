using System;
using System.Threading;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Scanner;

namespace De.Lantavo.Client.Common.Controllers
{
  public partial class LantavoScanControllerBase
  {
    /// <summary>
    /// The image files of the scanned pages, in page order, registered while the pages arrive
    /// and taken later (e.g. to add them to the scan job).
    /// </summary>
    public LantavoScanPageQueue PageImages { get; } = new LantavoScanPageQueue();

    /// <summary>
    /// Whether the scan service is an MDSS one, which announces the size of a page only some
    /// time after the page began; the transfer then waits for the size. The services here hand
    /// out the size together with the page.
    /// </summary>
    protected virtual bool IsMDSS => false;

    /// <summary>
    /// The status poll (every second): takes over the hardware, document and button state the
    /// scan service reports. Without an answer the states are unknown.
    /// </summary>
    private Task UpdateScannerStatusAsync(CancellationToken cancellationToken)
    {
      try
      {
        // The internal controller sets its service after the base constructor started the timer.
        if (ScanService == null)
        {
          return Task.CompletedTask;
        }
        var status = ExecuteServiceProxyCall(() => ScanService.RetrieveScannerStatus());
        var hardwareState = LantavoScannerHardwareState.Unknown;
        var documentState = LantavoScannerDocumentState.Unknown;
        var buttonState = LantavoScannerButtonState.Unknown;
        var errors = LantavoScannerErrors.TemporarilyUnavailable;
        if (status != null)
        {
          switch (status.HardwareState)
          {
            case LantavoScannerHardwareStateValue.Ready:
              hardwareState = LantavoScannerHardwareState.Ready;
              break;
            case LantavoScannerHardwareStateValue.Busy:
              hardwareState = LantavoScannerHardwareState.Busy;
              break;
            case LantavoScannerHardwareStateValue.Error:
              hardwareState = LantavoScannerHardwareState.Error;
              break;
          }
          documentState = status.DocumentInserted ? LantavoScannerDocumentState.DocumentInserted : LantavoScannerDocumentState.NoDocument;
          buttonState = status.ButtonPressed ? LantavoScannerButtonState.Pressed : LantavoScannerButtonState.Released;
          errors = hardwareState == LantavoScannerHardwareState.Error || status.ErrorCode != 0 ? LantavoScannerErrors.HardwareIssue : LantavoScannerErrors.None;
        }

        ScannerStateInfo = new LantavoScannerStateInfo
        {
          Errors = errors,
          Activities = ScanInProgress || hardwareState == LantavoScannerHardwareState.Busy ? LantavoScannerActivities.Busy : LantavoScannerActivities.Idle,
          HardwareState = hardwareState,
          DocumentState = documentState,
          ButtonState = buttonState,
        };
        ScannerDocumentStatus = documentState;
        ScannerButtonStatus = buttonState;
        ScannerHardwareStatus = hardwareState;
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
      return Task.CompletedTask;
    }

    private LantavoScannerInformation RetrieveScannerInformation()
    {
      return ExecuteServiceProxyCall(() => ScanService.RetrieveScannerInformation());
    }

    private LantavoScanResult RetrieveScanResult()
    {
      return ExecuteServiceProxyCall(() => ScanService.RetrieveScanResult());
    }

    /// <summary>
    /// Ends the image transfer of a scan: the service closes the scan and gives its pages away.
    /// </summary>
    private void CleanupImageTransfer()
    {
      ExecuteServiceProxyCall(() => ScanService.CloseScan());
    }
  }
}
