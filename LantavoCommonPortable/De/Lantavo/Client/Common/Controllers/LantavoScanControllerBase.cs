/*
 * Runs scans against a scan service and keeps scanner status, scanner identity and usage counters
 * in step with that service. StartScanAsync sends the request, pulls page images on a worker task
 * into PageImages and the preview manager, then fetches the result and, on success, adds the scan
 * to the scanner controller's counter. The property-change handlers chain together. When the
 * service becomes connected or a new active scanner is chosen, the active scanner is sent again.
 * When the scanner becomes ready, ScannerInformation is refreshed, and its firmware and serial
 * changes go back to the scanner controller. Every service call passes through
 * ExecuteServiceProxyCall, which subclasses override.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Scanner;
using De.Lantavo.ScanService;

namespace De.Lantavo.Client.Common.Controllers
{
  public partial class LantavoScanControllerBase : LantavoControllerBase, ILantavoScanController
  {
    private readonly ILantavoScannerController _scannerController;
    private readonly ILantavoScanPreviewUpdateManager _scanPreviewUpdateManager;
    private readonly LantavoTimer _timerUpdateScannerStatus;
    /// <summary>
    /// Waited on at the start of StartScanAsync and released in its finally block, so each scan
    /// holds it for its whole run, including the image transfer.
    /// </summary>
    private readonly LantavoSemaphore _scanServiceSemaphore = new LantavoSemaphore(1, 1);
    /// <summary>
    /// Size of the most recent page fetched by TransferImageDataAsync; StartScanAsync reads it
    /// afterwards to add length and area to the scan counter.
    /// </summary>
    private LantavoMillimeterSizePlain _latestScanSize;
    private bool _disposed;

    #region Properties

    public LantavoScannerInformation ScannerInformation { get; } = new LantavoScannerInformation();
    protected ILantavoScanService ScanService { get; set; }

    public const string ScanServiceConnectionStatusPropertyName = "ScanServiceConnectionStatus";
    private ConnectionState _scanServiceConnectionStatus;
    public ConnectionState ScanServiceConnectionStatus
    {
      get
      {
        return _scanServiceConnectionStatus;
      }
      protected set
      {
        // Raises the change only on a real transition; This_PropertyChanged relies on this, so
        // DoSetActiveScanner runs when the status becomes Connected rather than after every
        // successful call.
        if (_scanServiceConnectionStatus == value)
        {
          return;
        }
        _scanServiceConnectionStatus = value;
        OnPropertyChanged(ScanServiceConnectionStatusPropertyName);
      }
    }

    public const string ScanInProgressPropertyName = "ScanInProgress";
    private bool _scanInProgress;
    public bool ScanInProgress
    {
      get
      {
        return _scanInProgress;
      }
      private set
      {
        if (_scanInProgress == value)
        {
          return;
        }
        _scanInProgress = value;
        OnPropertyChanged(ScanInProgressPropertyName);
      }
    }

    /// <summary>
    ///   StatusWertbox: Scan/Stop
    /// </summary>
    public const string ScannerHardwareStatusPropertyName = "ScannerHardwareStatus";
    private LantavoScannerHardwareState _scannerHardwareStatus;
    public LantavoScannerHardwareState ScannerHardwareStatus
    {
      get
      {
        return _scannerHardwareStatus;
      }
      private set
      {
        if (_scannerHardwareStatus == value)
        {
          return;
        }
        _scannerHardwareStatus = value;
        OnPropertyChanged(ScannerHardwareStatusPropertyName);
      }
    }

    /// <summary>
    ///   StatusBox: Document (whether there is no paper inside or not)
    /// </summary>
    public const string ScannerDocumentStatusPropertyName = "ScannerDocumentStatus";
    private LantavoScannerDocumentState _scannerDocumentStatus;
    public LantavoScannerDocumentState ScannerDocumentStatus
    {
      get
      {
        return _scannerDocumentStatus;
      }
      private set
      {
        if (_scannerDocumentStatus == value)
        {
          return;
        }
        _scannerDocumentStatus = value;
        OnPropertyChanged(ScannerDocumentStatusPropertyName);
      }
    }

    /// <summary>
    ///   StatusButton: Scan
    /// </summary>
    public const string ScannerButtonStatusPropertyName = "ScannerButtonStatus";
    private LantavoScannerButtonState _scannerButtonStatus;
    public LantavoScannerButtonState ScannerButtonStatus
    {
      get
      {
        return _scannerButtonStatus;
      }
      private set
      {
        if (_scannerButtonStatus == value)
        {
          return;
        }
        _scannerButtonStatus = value;
        OnPropertyChanged(ScannerButtonStatusPropertyName);
      }
    }

    public const string ScannerStateInfoPropertyName = "ScannerStateInfo";
    private LantavoScannerStateInfo _scannerStateInfo = new LantavoScannerStateInfo();
    public LantavoScannerStateInfo ScannerStateInfo
    {
      get
      {
        return _scannerStateInfo;
      }
      private set
      {
        // Compares by value through ValueEquals, so a new instance with the same content raises no
        // change; two nulls also count as equal.
        if ((_scannerStateInfo != null && _scannerStateInfo.ValueEquals(value)) || (_scannerStateInfo == null && value == null))
        {
          return;
        }
        _scannerStateInfo = value;
        OnPropertyChanged(ScannerStateInfoPropertyName);
      }
    }

    #endregion Properties

    #region Constructor

    public LantavoScanControllerBase(
      ILantavoScanPreviewUpdateManager scanPreviewUpdateManager,
      ILantavoScannerController scannerController)
      : base(true)
    {
      _scanPreviewUpdateManager = scanPreviewUpdateManager ?? throw new ArgumentNullException(nameof(scanPreviewUpdateManager));
      _scannerController = scannerController ?? throw new ArgumentNullException(nameof(scannerController));

      // Backing fields are set directly, before the handlers below are attached, so these starting
      // values raise no PropertyChanged.
      _scanServiceConnectionStatus = ConnectionState.None;
      _scannerHardwareStatus = LantavoScannerHardwareState.Unknown;
      _scannerDocumentStatus = LantavoScannerDocumentState.Unknown;
      _scannerButtonStatus = LantavoScannerButtonState.Unknown;
      _scanInProgress = false;

      ScannerInformation.PropertyChanged += ScannerInformation_PropertyChanged;
      _scannerController.PropertyChanged += ScannerController_PropertyChanged;
      PropertyChanged += This_PropertyChanged;

      // The timer name includes this instance's hash code, so each controller's timer carries its
      // own name; it calls UpdateScannerStatusAsync and is started in the constructor itself.
      _timerUpdateScannerStatus = new LantavoTimer(
        "UpdateScannerStatus" + GetHashCode().ToString(CultureInfo.InvariantCulture),
        0,
        1000,
        true,
        UpdateScannerStatusAsync);
      _timerUpdateScannerStatus.Start();
    }

    #endregion Constructor

    #region Event handlers

    private void ScannerInformation_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        switch (e.PropertyName)
        {
          // Each identity change read from the scanner is forwarded to the scanner controller;
          // other property names are ignored.
          case nameof(ScannerInformation.FirmwareVersion):
            _scannerController.SetScannerFirmware(ScannerInformation.FirmwareVersion);
            LantavoTracer.TraceInfo("Firmware version changed to \"{0}\".", ScannerInformation.FirmwareVersion);
            break;
          case nameof(ScannerInformation.SerialNumber):
            _scannerController.SetScannerSerialNumber(ScannerInformation.SerialNumber);
            LantavoTracer.TraceInfo("Serial number changed to \"{0}\".", ScannerInformation.SerialNumber);
            break;
        }
      }
      catch (Exception ex)
      {
        // Exceptions are traced and swallowed here, so they never reach the code that raised the
        // property change.
        LantavoTracer.TraceException(ex);
      }
    }

    private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        switch (e.PropertyName)
        {
          case ScanServiceConnectionStatusPropertyName:
            // Only the change to Connected matters: a newly connected or reconnected service is
            // told the current active scanner again.
            if (ScanServiceConnectionStatus == ConnectionState.Connected)
            {
              DoSetActiveScanner();
              LantavoTracer.TraceInfo("DoSetActiveScanner called successfully (from scan-controller).");
            }
            break;
          case ScannerHardwareStatusPropertyName:
            if (ScannerHardwareStatus == LantavoScannerHardwareState.Ready)
            {
              // When the hardware becomes Ready, fresh scanner information is merged in, which in
              // turn fires ScannerInformation_PropertyChanged for a changed firmware version or
              // serial number.
              ScannerInformation.Merge(RetrieveScannerInformation());
            }
            break;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void ScannerController_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        switch (e.PropertyName)
        {
          // The property name is matched as a literal string; any other change on the scanner
          // controller is ignored.
          case "ActiveScanner":
            DoSetActiveScanner();
            LantavoTracer.TraceInfo("DoSetActiveScanner called successfully (from scanner-controller).");
            break;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    #endregion Event handlers

    #region ILantavoScanController

    public async Task<LantavoScanResult> StartScanAsync(
      LantavoScanSetting scanSetting,
      bool isPreviewScan,
      LantavoDocumentFormatType documentFormatType,
      LantavoScanSpeed scanSpeed,
      double resolutionFactor)
    {
      if (scanSetting == null)
      {
        throw new ArgumentNullException(nameof(scanSetting));
      }

      LantavoScanResult result = null;
      _scanServiceSemaphore.Semaphore.Wait();
      try
      {
        var request = new LantavoScanRequest(scanSetting, isPreviewScan, 500, documentFormatType, scanSpeed);
        // A factor of zero or less keeps the request's own resolution. Otherwise the resolution is
        // scaled, rounded and capped at the active scanner's physical X resolution, or at 600 when
        // that is unknown. For example, if the request's resolution is 300, a factor of 1.5 gives
        // 450, while a factor of 3 gives 900, which is capped to 600.
        if (resolutionFactor > 0)
        {
          var maxResolution = _scannerController.ActiveScanner?.Resolution?.PhysicalResolution?.X ?? 600d; // max resolution by driver
          request.OutputResolution = Math.Min(Math.Round(request.OutputResolution * resolutionFactor), maxResolution);
        }

        // requestResult is false if the service refuses the request, or, in a subclass that
        // swallows failures, if the call fails. In that case no transfer runs and result stays
        // null.
        var requestResult = ExecuteServiceProxyCall(() => ScanService.SetScanRequest(request));
        if (requestResult)
        {
          ScanInProgress = true;
          // All images are transferred before the result is requested. ConfigureAwait(true)
          // resumes on the captured context, so ScanInProgress and later property changes are
          // raised there.
          await TransferImageDataThreadAsync().ConfigureAwait(true);
          result = await RetrieveScanResultAsync().ConfigureAwait(true);
        }
        else
        {
          LantavoTracer.TraceWarning("ScanRequest failed!");
        }

        // Builds a new counter from a copy of the current one instead of changing it in place,
        // then hands it back through SetScanCounter. For example, a last page of width 210 and
        // height 297 scanned in color adds 297 to RunLength, 62370 to ColorArea and one each to
        // ColorCount and Count.
        if (result != null && result.ScanSuccessful)
        {
          var newCounter = new LantavoScanCounter();
          newCounter.Merge(_scannerController.ScanCounter);
          newCounter.RunLength += _latestScanSize.Height;
          if (request.ColorMode == LantavoColorMode.Color)
          {
            newCounter.ColorArea += (_latestScanSize.Width * _latestScanSize.Height);
            ++newCounter.ColorCount;
          }
          else
          {
            newCounter.MonoArea += (_latestScanSize.Width * _latestScanSize.Height);
            ++newCounter.MonoCount;
          }
          ++newCounter.Count;
          _scannerController.SetScanCounter(newCounter);
        }
      }
      catch (Exception ex)
      {
        // Failures are traced, not rethrown; the caller sees only a result with ScanSuccessful set
        // to false.
        LantavoTracer.TraceException(ex);
      }
      finally
      {
        // Runs on success and on failure alike, so the busy flag is cleared and the semaphore
        // freed even when the transfer throws.
        CleanupImageTransfer();
        ScanInProgress = false;
        _scanServiceSemaphore.Semaphore.Release();
      }

      // Never returns null; a missing result becomes an unsuccessful one.
      return result ?? new LantavoScanResult() { ScanSuccessful = false };
    }

    /// <summary>
    ///   Set the width detection mode in the service
    /// </summary>
    public void UpdateWidthDetection(LantavoCutMode scanMode)
    {
      ExecuteServiceProxyCall(() => ScanService.SetWidthDetection(scanMode));
    }

    /// <summary>
    ///   Stop windows service for scan
    /// </summary>
    public virtual void StopScanService()
    {
      // nothing to do here
    }

    /// <summary>
    ///   Start windows service for scan
    /// </summary>
    public virtual void StartScanService()
    {
      // nothing to do here
    }

    #endregion ILantavoScanController

    #region Data transfer

    private Task TransferImageDataThreadAsync()
    {
      // Runs the transfer loop on the thread pool, so the service polling and file writes stay off
      // the caller's context.
      return Task.Run(TransferImageDataAsync);
    }

    private async Task TransferImageDataAsync()
    {
      // Holds the scan folder while the transfer runs and is cleared on success, so the finally
      // block deletes the folder only after a failure.
      string scannedImagesPath = null;
      try
      {
        // A random name gives each scan its own folder under the product's temp directory.
        var scanId = Path.GetRandomFileName();
        scannedImagesPath = Path.Combine(Path.GetTempPath(), LantavoProductInformation.ProductTempDirectoryName, scanId);

        Directory.CreateDirectory(scannedImagesPath);

        LantavoScanState scanStatus;
        var pageNumber = 1;
        bool flipImage = false;

        // Loops until the service reports Ready. The state is read before the page is fetched, so
        // the pass that first sees Ready still collects one more page before the loop ends.
        do
        {
          scanStatus = ExecuteServiceProxyCall(() => ScanService.RetrieveState());
          var size = ExecuteServiceProxyCall(() => LantavoScanStreamRetriever.GetScanImageSize(ScanService.RetrievePreviewInfo(), true, flipImage));
          // A missing or zero-sized page is retried once per second while IsMDSS is set. Otherwise
          // the wait ends at once, and a zero-sized but non-null size still goes on to the
          // retriever below.
          while (size == null || size.Width == 0 || size.Height == 0)
          {
            if (IsMDSS)
            {
              await Task.Delay(1000).ConfigureAwait(true);
              size = ExecuteServiceProxyCall(() => LantavoScanStreamRetriever.GetScanImageSize(ScanService.RetrievePreviewInfo(), true, flipImage));
            }
            else
            {
              break;
            }
          }

          if (size != null)
          {
            var resolution = ExecuteServiceProxyCall(() => ScanService.RetrievePreviewInfo().ResolutionDpi);
            LantavoScanStreamRetriever scanRetriever;
            if (!string.IsNullOrEmpty(scannedImagesPath))
            {
              scanRetriever = new LantavoScanStreamRetriever(ScanService, scannedImagesPath, ".sis", true);
            }
            else
            {
              scanRetriever = new LantavoScanStreamRetriever(ScanService, scannedImagesPath);
            }

            // Overwritten on every page, so after the loop it holds the size of the last page.
            _latestScanSize = size;
            var scannerCapabilities = _scannerController.ActiveScanner;
            var showHardBorder = scannerCapabilities?.ScannerDescription?.ShowHardBorder ?? false;
            var image = scanRetriever.GetScanImage(size.Width, size.Height, resolution, true, showHardBorder, flipImage);
            // The page number advances only for images that came back, so pages are numbered 1, 2,
            // 3 without gaps even if some fetches returned null.
            if (image != null)
            {
              // register image path for later retrieval
              PageImages.Enqueue(scanRetriever.LastImagePath);
              _scanPreviewUpdateManager.SetPreviewImage(image, pageNumber);
              ++pageNumber;
            }
            scanRetriever.EndingScanImage();
          }
        } while (scanStatus != LantavoScanState.Ready);

        // A pageNumber above 1 means at least one image was produced; with none, neither
        // PageImages nor the preview manager is told that the scan finished.
        if (pageNumber > 1)
        {
          PageImages.Complete();
          _scanPreviewUpdateManager.PreviewComplete();
        }

        // The files are now referenced by the paths queued in PageImages, so the folder must
        // survive the finally block.
        scannedImagesPath = null;
      }
      catch (Exception ex)
      {
        // The preview is cancelled on any failure; the exception is traced, not rethrown, so
        // StartScanAsync still goes on to ask for the scan result.
        _scanPreviewUpdateManager.PreviewCancelled();
        LantavoTracer.TraceException(ex);
      }
      finally
      {
        // When something went wrong while fetching images the image folder wasn't cleaned up
        if (!string.IsNullOrEmpty(scannedImagesPath) && Directory.Exists(scannedImagesPath))
        {
          LantavoFilesystem.CleanupDirectory(scannedImagesPath, null);
        }
      }
    }

    private async Task<LantavoScanResult> RetrieveScanResultAsync()
    {
      return await Task.Run(RetrieveScanResult).ConfigureAwait(true);
    }

    private async Task<LantavoScannerInformation> RetrieveScanInformationAsync()
    {
      return await Task.Run(RetrieveScannerInformation).ConfigureAwait(true);
    }

    #endregion Data transfer

    #region Private methods

    protected void DoSetActiveScanner()
    {
      // DisplayName becomes null when there is no active scanner.
      ScannerInformation.DisplayName = _scannerController.ActiveScanner?.ScannerDescription?.DisplayName;
      LantavoScannerInfo scannerInfo = null;
      if (_scannerController.ActiveScanner != null)
      {
        // The service receives a deep copy made by an XML round trip, not the controller's own
        // instance; with no active scanner it receives null.
        scannerInfo = LantavoNewTools.DeepCloneByXml(_scannerController.ActiveScanner);
      }
      ExecuteServiceProxyCall(() => ScanService.SetActiveScanner(scannerInfo));
    }

    protected virtual void ExecuteServiceProxyCall(Action action)
    {
      // The base version calls straight through: exceptions reach the caller, and no connection
      // status is tracked.
      action?.Invoke();
    }

    protected virtual TReturn ExecuteServiceProxyCall<TReturn>(Func<TReturn> func)
    {
      if (func == null)
      {
        return default(TReturn);
      }
      return func.Invoke();
    }

    #endregion Private methods

    #region IDisposable

    /// <summary>
    /// Detaches this instance's handlers and stops the timer once; later calls do nothing because
    /// of _disposed.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          PropertyChanged -= This_PropertyChanged;
          _timerUpdateScannerStatus.Stop();
          _timerUpdateScannerStatus?.Dispose();
          if (_scannerController != null)
          {
            _scannerController.PropertyChanged -= ScannerController_PropertyChanged;
          }
          if (ScannerInformation != null)
          {
            ScannerInformation.PropertyChanged -= ScannerInformation_PropertyChanged;
          }
        }
        _disposed = true;
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion IDisposable
  }
}
