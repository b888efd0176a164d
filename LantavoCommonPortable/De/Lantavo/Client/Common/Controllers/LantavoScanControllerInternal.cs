/*
 * Runs the scan service in process: the given service object is used directly, the status is
 * Connected from the start, and the base ExecuteServiceProxyCall lets any service exception reach
 * the caller.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Scanner;
using De.Lantavo.ScanService;

namespace De.Lantavo.Client.Common.Controllers
{
  public class LantavoScanControllerInternal : LantavoScanControllerBase
  {
    #region Constructor

    public LantavoScanControllerInternal(
      ILantavoScanPreviewUpdateManager scanPreviewUpdateManager,
      ILantavoScannerController scannerController,
      ILantavoScanService scanService)
      : base(scanPreviewUpdateManager, scannerController)
    {
      ScanService = scanService ?? throw new ArgumentNullException(nameof(scanService));
      ScanServiceConnectionStatus = ConnectionState.Connected;
      DoSetActiveScanner();
    }

    #endregion Constructor
  }
}
