// Stand-in worker: answers the graphics engine commands of the client (replaces the renderer of
// LantavoGraphicsEngineClient.exe). Every command gets its progress and data replies and exactly
// one final reply that echoes the command's id; the results are computed from the input files.
namespace De.Lantavo.GraphicsEngine.StandIn
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Text;
  using De.Lantavo.Common.Model;
  using De.Lantavo.Ipc;

  internal sealed partial class LantavoStandInWorker : IDisposable
  {
    /// <summary>Image lines per graphics data reply.</summary>
    private const int LinesPerDataBlock = 64;

    private readonly string _pipeId;
    private readonly string _tempPath;
    private readonly LantavoIpcClient _client = new LantavoIpcClient();
    private readonly BlockingCollection<LantavoIpcCommandBase> _commands = new BlockingCollection<LantavoIpcCommandBase>();
    private readonly ConcurrentDictionary<Guid, bool> _interrupted = new ConcurrentDictionary<Guid, bool>();
    private int _id;

    /// <summary>Where logs and printer jobs go: the engine's debug path, else the temp path.</summary>
    private string _outputPath;

    public LantavoStandInWorker(string pipeId, string tempPath)
    {
      _pipeId = pipeId;
      _tempPath = string.IsNullOrEmpty(tempPath) ? Path.GetTempPath() : tempPath;
    }

    /// <summary>Serves the commands until the pipe closes; returns the exit code.</summary>
    public int Run()
    {
      _client.DataReceived += (sender, e) =>
      {
        // An interrupt is taken at once; all other commands run one after the other.
        if (e.Command is LantavoIpcCommandInterruptGff interrupt)
        {
          _interrupted[interrupt.Info] = true;
        }
        else
        {
          _commands.Add(e.Command);
        }
      };
      _client.ConnectionFailed += (sender, e) => _commands.CompleteAdding();
      _client.Start(_pipeId);

      foreach (LantavoIpcCommandBase command in _commands.GetConsumingEnumerable())
      {
        try
        {
          Execute(command);
        }
        catch (Exception exception)
        {
          Send(new LantavoIpcReplyError(exception, command.Info));
        }
      }

      return 0;
    }

    private void Send(LantavoIpcCommandBase reply)
    {
      _client.SendCommand(reply);
    }

    private bool IsInterrupted(Guid info)
    {
      return _interrupted.ContainsKey(info);
    }

    private void Execute(LantavoIpcCommandBase command)
    {
      switch (command)
      {
        case LantavoIpcCommandInit init:
          _id = init.Id;
          _outputPath = string.IsNullOrEmpty(init.GraphicsEngineDebugPath) ? _tempPath : init.GraphicsEngineDebugPath;
          Directory.CreateDirectory(_outputPath);
          Send(new LantavoIpcReplyCommandFinished(true, null, init.Info));
          break;
        case LantavoIpcCommandSizeDetect sizeDetect:
          SizeDetect(sizeDetect);
          break;
        case LantavoIpcCommandHistogram histogram:
          Histogram(histogram);
          break;
        case LantavoIpcCommandPreview preview:
          Preview(preview);
          break;
        case LantavoIpcCommandPreviewTile previewTile:
          PreviewTiles(previewTile);
          break;
        case LantavoIpcCommandSeparatorSheet separatorSheet:
          SeparatorSheet(separatorSheet);
          break;
        case LantavoIpcCommandGffCallPrint print:
          Print(print);
          break;
        case LantavoIpcCommandGffCallMultipagePs multipagePs:
          SplitMultipagePs(multipagePs);
          break;
        case LantavoIpcCommandDither dither:
          Dither(dither);
          break;
        case LantavoIpcCommandScanProcessing scanProcessing:
          ScanProcessing(scanProcessing);
          break;
        case LantavoIpcCommandScan scan:
          Scan(scan);
          break;
        case LantavoIpcCommandScanner scanner:
          ScannerCommand(scanner);
          break;
        default:
          throw new NotSupportedException("Unknown graphics engine command " + command.GetType().Name);
      }
    }

    private string WriteLog(Guid info, string text)
    {
      string logFile = Path.Combine(_outputPath, string.Format(CultureInfo.InvariantCulture, "gff{0}_{1}.log", _id, info));
      File.WriteAllText(logFile, text);
      return logFile;
    }

    #region Size detection

    private void SizeDetect(LantavoIpcCommandSizeDetect command)
    {
      LantavoFileDetail fileDetail = new LantavoFileDetail
                                     {
                                       OriginalFileName = string.IsNullOrEmpty(command.OriginalFileName) ? command.InputFile : command.OriginalFileName,
                                       FilePoolFileName = command.InputFile,
                                       FileSizeInBytes = new FileInfo(command.InputFile).Length
                                     };
      List<LantavoPageDetail> pages = LantavoStandInPageDetection.DetectPages(command.InputFile, command.DetectColor, out LantavoFileType fileType);
      fileDetail.FileType = fileType;
      fileDetail.TotalNumberOfPages = pages.Count;
      Send(new LantavoIpcReplySizeDetect(fileDetail, false, command.Info, null));
      for (int i = 0; i < pages.Count; i++)
      {
        pages[i].FileDetail = fileDetail;
        fileDetail.PageDetails.Add(pages[i]);
        Send(new LantavoIpcReplyPageDetail(pages[i], i, command.Info));
      }

      string logFile = WriteLog(command.Info, string.Format(CultureInfo.InvariantCulture, "Size detect {0}: {1} page(s), type {2}", command.InputFile, pages.Count, fileDetail.FileType));
      Send(new LantavoIpcReplySizeDetect(fileDetail, true, command.Info, logFile));
    }

    #endregion

    #region Histogram, preview and tiles

    /// <summary>The page of the input clipped to the rectangle (in millimeters); a PostScript page is an empty white page.</summary>
    private static LantavoStandInImage LoadArea(string inputFile, LantavoMillimeterRectangle rectangle)
    {
      LantavoStandInImage image;
      if (LantavoStandInPostScript.IsPostScript(inputFile))
      {
        LantavoStandInPostScript postScript = LantavoStandInPostScript.Load(inputFile);
        // The PostScript is never interpreted here. The page is only its bounding-box size at 72
        // dpi, filled white, so its histogram holds 255 in every channel and its preview is blank.
        // A PostScript interpreter would draw the page's content instead.
        image = new LantavoStandInImage(LantavoStandInImage.MillimeterToPixel(postScript.WidthMm, 72), LantavoStandInImage.MillimeterToPixel(postScript.HeightMm, 72), 72);
        image.Fill(255, 255, 255);
      }
      else
      {
        image = LantavoStandInImage.Load(inputFile);
      }

      if (rectangle == null || rectangle.Width <= 0 || rectangle.Height <= 0)
      {
        return image;
      }

      return image.Crop(LantavoStandInImage.MillimeterToPixel(rectangle.Left, image.Dpi), LantavoStandInImage.MillimeterToPixel(rectangle.Top, image.Dpi), LantavoStandInImage.MillimeterToPixel(rectangle.Width, image.Dpi), LantavoStandInImage.MillimeterToPixel(rectangle.Height, image.Dpi));
    }

    private void Histogram(LantavoIpcCommandHistogram command)
    {
      LantavoStandInImage image = LoadArea(command.InputFile, command.Rectangle);
      Send(new LantavoIpcReplyProgress(50, command.Info));
      LantavoHistogram histogram;
      if (command.ColorSpace == LantavoColorManagementColorSpace.Lab)
      {
        LantavoHistogramLab lab = new LantavoHistogramLab();
        for (int i = 0; i < image.Rgb.Length; i += 3)
        {
          LantavoStandInColor.RgbToLab(image.Rgb[i], image.Rgb[i + 1], image.Rgb[i + 2], out double l, out double a, out double b);
          lab.LChannel.Add((byte)Math.Clamp(Math.Round(l), 0, 100));
          lab.AChannel.Add((byte)Math.Clamp(Math.Round(a) + LantavoHistogramLab.AbOffset, 0, 255));
          lab.BChannel.Add((byte)Math.Clamp(Math.Round(b) + LantavoHistogramLab.AbOffset, 0, 255));
        }

        histogram = lab;
      }
      else
      {
        LantavoHistogramRgb rgb = new LantavoHistogramRgb();
        for (int i = 0; i < image.Rgb.Length; i += 3)
        {
          rgb.RedChannel.Add(image.Rgb[i]);
          rgb.GreenChannel.Add(image.Rgb[i + 1]);
          rgb.BlueChannel.Add(image.Rgb[i + 2]);
        }

        histogram = rgb;
      }

      string logFile = WriteLog(command.Info, string.Format(CultureInfo.InvariantCulture, "Histogram {0}: {1}x{2} pixels", command.InputFile, image.Width, image.Height));
      Send(new LantavoIpcReplyHistogramFinished(histogram, true, logFile, command.Info));
    }

    private void Preview(LantavoIpcCommandPreview command)
    {
      LantavoStandInImage area = LoadArea(command.InputFile, command.Rectangle);
      LantavoStandInImage preview = area.Scale((int)command.PreviewWidth, (int)command.PreviewHeight);
      if (!string.IsNullOrEmpty(command.OutputFile))
      {
        preview.SaveBmp(command.OutputFile);
      }

      Send(new LantavoIpcReplyProgress(50, command.Info));
      if (command.GraphicsDataWidth > 0)
      {
        int width = (int)command.GraphicsDataWidth;
        int height = Math.Max(1, (int)Math.Round((double)area.Height * width / Math.Max(1, area.Width)));
        SendGraphicsData(area.Scale(width, height), command.Info);
      }

      Send(new LantavoIpcReplyCommandFinished(!IsInterrupted(command.Info), WriteLog(command.Info, "Preview " + command.InputFile), command.Info));
    }

    /// <summary>Sends the format and then the image lines in blocks; the last block carries EndOfData.</summary>
    private void SendGraphicsData(LantavoStandInImage image, Guid info)
    {
      LantavoGraphicsDataFormat format = new LantavoGraphicsDataFormat { IsColor = true, BytesPerLine = (uint)(image.Width * 3) };
      format.Size.Width = image.Width;
      format.Size.Height = image.Height;
      format.Resolution.HorizontalDpi = image.Dpi;
      format.Resolution.VerticalDpi = image.Dpi;
      Send(new LantavoIpcReplyGraphicsDataInit(format, info));
      int lineBytes = image.Width * 3;
      for (int line = 0; line < image.Height; line += LinesPerDataBlock)
      {
        int lines = Math.Min(LinesPerDataBlock, image.Height - line);
        byte[] block = new byte[lines * lineBytes];
        Buffer.BlockCopy(image.Rgb, line * lineBytes, block, 0, block.Length);
        bool endOfData = line + lines >= image.Height || IsInterrupted(info);
        Send(new LantavoIpcReplyGraphicsData(block, endOfData, info));
        if (endOfData)
        {
          break;
        }
      }
    }

    private void PreviewTiles(LantavoIpcCommandPreviewTile command)
    {
      LantavoStandInImage area = LoadArea(command.InputFile, command.Rectangle);
      StringBuilder log = new StringBuilder("Tile preview " + command.InputFile);
      int done = 0;
      foreach (LantavoGffPreviewTile tile in command.Tiles)
      {
        if (IsInterrupted(command.Info))
        {
          break;
        }

        double scaling = tile.Scaling > 0 ? tile.Scaling : 1;
        LantavoStandInImage preview = area.Scale((int)Math.Round(command.PreviewWidth * scaling), (int)Math.Round(command.PreviewHeight * scaling));
        LantavoStandInImage image = preview.Crop((int)tile.Rectangle.Left, (int)tile.Rectangle.Top, (int)tile.Rectangle.Width, (int)tile.Rectangle.Height);
        string extension = Path.GetExtension(tile.OutputFileName).ToLowerInvariant();
        if (extension == ".bmp")
        {
          image.SaveBmp(tile.OutputFileName);
        }
        else if (extension == ".tif" || extension == ".tiff")
        {
          image.SaveTiff(tile.OutputFileName);
        }
        else
        {
          throw new NotSupportedException("Unsupported tile format " + extension);
        }

        done++;
        log.AppendLine().Append(tile);
        Send(new LantavoIpcReplyProgress(100.0 * done / command.Tiles.Count, command.Info));
      }

      Send(new LantavoIpcReplyCommandFinished(done == command.Tiles.Count, WriteLog(command.Info, log.ToString()), command.Info));
    }

    #endregion

    #region Print, separator sheet, multipage PostScript, dither

    private void Print(LantavoIpcCommandGffCallPrint command)
    {
      string printerJobId = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", _id, command.Info.ToString("N").Substring(0, 8));
      string printFile = Path.Combine(_outputPath, printerJobId + ".prn");
      LantavoPrinterReturnInfo returnInfo = new LantavoPrinterReturnInfo { PrinterJobId = printerJobId };
      StringBuilder log = new StringBuilder("Print job " + printerJobId);
      List<LantavoPrintObject> printObjects = command.PrintTask.PrintObjects.ToList();
      using (FileStream output = File.Create(printFile))
      {
        for (int i = 0; i < printObjects.Count && !IsInterrupted(command.Info); i++)
        {
          LantavoPrintObject printObject = printObjects[i];
          LantavoStandInImage image = LoadArea(printObject.CoreDetail.LocalFileName, printObject.AreaRectangle);
          string pageFile = Path.Combine(_outputPath, printerJobId + "_" + i.ToString(CultureInfo.InvariantCulture) + ".pbm");
          int blackPixels = image.SaveDitheredPbm(pageFile);
          byte[] page = File.ReadAllBytes(pageFile);
          File.Delete(pageFile);
          output.Write(page, 0, page.Length);

          // Ink is the black share of the printed area.
          double pixelArea = Math.Pow(25.4 / image.Dpi, 2);
          LantavoCostTrackingData costTrackingData = new LantavoCostTrackingData
                                                     {
                                                       LastPrintedAt = DateTime.Now,
                                                       PrintedArea = image.Width * image.Height * pixelArea,
                                                       MediaLength = image.HeightMm,
                                                       InkConsumption = blackPixels * pixelArea
                                                     };
          Send(new LantavoIpcReplyCostTrackingData(costTrackingData, printObject.Id, command.Info));
          Send(new LantavoIpcReplyProgress(100.0 * (i + 1) / printObjects.Count, command.Info));
          returnInfo.PagesPrinted++;
          returnInfo.MediaLengthUsed += image.HeightMm;
          log.AppendLine().AppendFormat(CultureInfo.InvariantCulture, "Object {0}: {1}x{2} px, ink {3:0.##} mm2", printObject.Id, image.Width, image.Height, costTrackingData.InkConsumption);
        }

        returnInfo.BytesSent = output.Length;
      }

      bool success = !IsInterrupted(command.Info);
      Send(new LantavoIpcReplyPrintFinished(returnInfo, success, WriteLog(command.Info, log.ToString()), command.Info));
    }

    private void SeparatorSheet(LantavoIpcCommandSeparatorSheet command)
    {
      string printerJobId = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", _id, command.Info.ToString("N").Substring(0, 8));
      string text = string.Format(CultureInfo.InvariantCulture, "SEPARATOR {0:0.##}mm\n{1}\n", command.Height, command.Text);
      string printFile = Path.Combine(_outputPath, printerJobId + ".prn");
      File.WriteAllText(printFile, text);
      LantavoPrinterReturnInfo returnInfo = new LantavoPrinterReturnInfo { PrinterJobId = printerJobId, PagesPrinted = 1, BytesSent = new FileInfo(printFile).Length, MediaLengthUsed = command.Height };
      Send(new LantavoIpcReplyPrintFinished(returnInfo, true, WriteLog(command.Info, text), command.Info));
    }

    private void SplitMultipagePs(LantavoIpcCommandGffCallMultipagePs command)
    {
      string inputFile = command.PrintObject.CoreDetail.LocalFileName;
      LantavoStandInPostScript postScript = LantavoStandInPostScript.Load(inputFile);
      string baseName = Path.GetFileNameWithoutExtension(inputFile);
      int written = 0;
      for (int i = 0; i < postScript.Pages.Count && !IsInterrupted(command.Info); i++)
      {
        string pageFile = Path.Combine(_tempPath, string.Format(CultureInfo.InvariantCulture, "{0}_{1}_page{2}.ps", baseName, command.Info.ToString("N").Substring(0, 8), i + 1));
        File.WriteAllText(pageFile, postScript.PageDocument(i));
        written++;
        Send(new LantavoIpcReplyMultipagePs(pageFile, i, command.Info));
      }

      Send(new LantavoIpcReplyCommandFinished(written == postScript.Pages.Count, WriteLog(command.Info, string.Format(CultureInfo.InvariantCulture, "Split {0} into {1} page(s)", inputFile, written)), command.Info));
    }

    private void Dither(LantavoIpcCommandDither command)
    {
      LantavoStandInImage image = LoadArea(command.PrintObject.CoreDetail.LocalFileName, command.PrintObject.AreaRectangle);
      Send(new LantavoIpcReplyProgress(50, command.Info));
      int blackPixels = image.SaveDitheredPbm(command.OutputFile);
      Send(new LantavoIpcReplyCommandFinished(true, WriteLog(command.Info, string.Format(CultureInfo.InvariantCulture, "Dither {0}: {1} black pixels", command.OutputFile, blackPixels)), command.Info));
    }

    #endregion

    public void Dispose()
    {
      _client.Dispose();
      _commands.Dispose();
    }
  }
}
