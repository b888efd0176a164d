// Stand-in for the local scan service (replaces the device service behind ILantavoScanService of
// part 002, which drives a scanner attached to the workstation): an in-process scanner. A scan
// request "scans" a page of the requested size at the requested resolution: the page is an 8-bit
// gray image (one byte per pixel, rows top to bottom, a gradient across the width), which it hands
// out as preview stream and writes as the result file. The state goes Scanning while a request
// runs and Ready when the page is there.
using System;
using System.IO;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Scanner;
using De.Lantavo.ScanService;

namespace LantavoScanService
{
    public sealed class LantavoInProcessScanService : ILantavoScanService
    {
        private readonly object _lock = new object();
        private readonly string _outputFolder;
        private LantavoScannerInfo _scanner;
        private LantavoScannerSetting _scannerSetting = new LantavoScannerSetting();
        private LantavoCutMode _cutMode;
        private LantavoScanState _state = LantavoScanState.Ready;
        private Exception _stateException;
        private byte[] _page;
        private LantavoPreviewInfoResponse _previewInfo;
        private LantavoScanResult _result;

        public LantavoInProcessScanService(string outputFolder)
        {
            _outputFolder = outputFolder ?? throw new ArgumentNullException(nameof(outputFolder));
        }

        public bool SetActiveScanner(LantavoScannerInfo scanner)
        {
            lock (_lock)
            {
                _scanner = scanner;
                return scanner != null;
            }
        }

        public bool SetScannerSetting(LantavoScannerSetting scannerSetting)
        {
            lock (_lock)
            {
                _scannerSetting = scannerSetting ?? throw new ArgumentNullException(nameof(scannerSetting));
                _cutMode = scannerSetting.CutMode;
                return true;
            }
        }

        public bool SetWidthDetection(LantavoCutMode cutMode)
        {
            lock (_lock)
            {
                _cutMode = cutMode;
                return true;
            }
        }

        /// <summary>Scans one page of the requested size; without an active scanner or size it fails.</summary>
        public bool SetScanRequest(LantavoScanRequest scanRequest)
        {
            lock (_lock)
            {
                _state = LantavoScanState.Scanning;
                _stateException = null;
                try
                {
                    var size = scanRequest?.ScanSetting?.ScanSize;
                    if (_scanner == null || size == null || size.Width <= 0 || size.Height <= 0 || scanRequest.OutputResolution <= 0)
                    {
                        throw new InvalidOperationException(_scanner == null ? "No scanner is active." : "The scan request has no size or resolution.");
                    }
                    var maximumWidth = _scanner.ScannerDescription?.MaximumWidth ?? 0;
                    var widthMillimeter = maximumWidth > 0 ? Math.Min(size.Width, maximumWidth) : size.Width;
                    var width = (int)Math.Round(widthMillimeter / 25.4 * scanRequest.OutputResolution);
                    var height = (int)Math.Round(size.Height / 25.4 * scanRequest.OutputResolution);
                    _page = new byte[width * height];
                    for (var y = 0; y < height; y++)
                    {
                        for (var x = 0; x < width; x++)
                        {
                            _page[y * width + x] = (byte)(255 * x / Math.Max(1, width - 1));
                        }
                    }
                    _previewInfo = new LantavoPreviewInfoResponse { WidthPixel = width, HeightPixel = height, ResolutionDpi = scanRequest.OutputResolution, PageNumber = 1, IsComplete = true };
                    var file = Path.Combine(_outputFolder, $"{scanRequest.ScanSetting.FileName ?? "scan"}_{Guid.NewGuid():N}.gray");
                    if (!scanRequest.IsPreviewScan)
                    {
                        File.WriteAllBytes(file, _page);
                    }
                    _result = new LantavoScanResult
                    {
                        ScanSuccessful = true,
                        OutputFileName = scanRequest.IsPreviewScan ? null : file,
                        PageCount = 1,
                        WidthMillimeter = widthMillimeter,
                        HeightMillimeter = size.Height
                    };
                    _state = LantavoScanState.Ready;
                    return true;
                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is IOException || ex is UnauthorizedAccessException)
                {
                    _stateException = ex;
                    _state = LantavoScanState.Error;
                    _result = new LantavoScanResult { ScanSuccessful = false, ErrorMessage = ex.Message };
                    return false;
                }
            }
        }

        public LantavoScanState RetrieveState()
        {
            lock (_lock)
            {
                return _state;
            }
        }

        public Exception RetrieveStateException()
        {
            lock (_lock)
            {
                return _stateException;
            }
        }

        public Stream RetrievePreviewStream()
        {
            lock (_lock)
            {
                return _page == null ? Stream.Null : new MemoryStream(_page, false);
            }
        }

        public LantavoPreviewInfoResponse RetrievePreviewInfo()
        {
            lock (_lock)
            {
                return _previewInfo ?? new LantavoPreviewInfoResponse();
            }
        }

        public LantavoScanResult RetrieveScanResult()
        {
            lock (_lock)
            {
                return _result;
            }
        }

        /// <summary>Ends the scan: the page is given away.</summary>
        public bool CloseScan()
        {
            lock (_lock)
            {
                var hadPage = _page != null;
                _page = null;
                _previewInfo = null;
                _state = LantavoScanState.Ready;
                return hadPage;
            }
        }

        public LantavoScannerInformation RetrieveScannerInformation()
        {
            lock (_lock)
            {
                return new LantavoScannerInformation
                {
                    DisplayName = _scanner?.ScannerDescription?.DisplayName,
                    FirmwareVersion = _scannerSetting.CurrentScannerFirmwareVersion,
                    SerialNumber = _scannerSetting.CurrentScannerSerialNumber
                };
            }
        }

        public LantavoScannerStatus RetrieveScannerStatus()
        {
            lock (_lock)
            {
                return new LantavoScannerStatus
                {
                    HardwareState = _scanner == null ? LantavoScannerHardwareStateValue.Unknown
                        : _state == LantavoScanState.Error ? LantavoScannerHardwareStateValue.Error
                        : _state == LantavoScanState.Scanning ? LantavoScannerHardwareStateValue.Busy
                        : LantavoScannerHardwareStateValue.Ready,
                    ErrorCode = _state == LantavoScanState.Error ? 1 : 0,
                    Message = _stateException?.Message ?? _state.ToString(),
                    DocumentInserted = _page != null
                };
            }
        }

        public bool ResetScanner()
        {
            lock (_lock)
            {
                _page = null;
                _previewInfo = null;
                _result = null;
                _stateException = null;
                _state = LantavoScanState.Ready;
                return _scanner != null;
            }
        }

        /// <summary>A light normalization needs an active scanner and no running scan.</summary>
        public bool LightNormalization()
        {
            lock (_lock)
            {
                return _scanner != null && _state != LantavoScanState.Scanning;
            }
        }
    }
}
