// Stand-in worker: the scanner side (replaces the scanner firmware behind the graphics engine).
// The stand-in scanner's document feeder is its resource directory: every image file there is
// a document waiting to be scanned, taken in name order; a scan delivers the document and takes
// it out of the feeder.
namespace De.Lantavo.GraphicsEngine.StandIn
{
  using System;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using De.Lantavo.Common;
  using De.Lantavo.Common.Model;
  using De.Lantavo.Ipc;

  internal sealed partial class LantavoStandInWorker
  {
    private static readonly string[] DocumentExtensions = { ".ppm", ".pgm", ".bmp" };

    private static string NextDocument(LantavoScannerInfo scannerInfo)
    {
      string feeder = scannerInfo?.ResourceDirectory;
      if (string.IsNullOrEmpty(feeder) || !Directory.Exists(feeder))
      {
        return null;
      }

      return Directory.GetFiles(feeder).Where(x => DocumentExtensions.Contains(Path.GetExtension(x).ToLowerInvariant())).OrderBy(x => x, StringComparer.Ordinal).FirstOrDefault();
    }

    private void ScannerCommand(LantavoIpcCommandScanner command)
    {
      string feeder = command.ScannerInfo?.ResourceDirectory;
      bool ready = !string.IsNullOrEmpty(feeder) && Directory.Exists(feeder) && command.ScannerCommand != LantavoScannerCommand.StopScanner;
      LantavoScannerStatus status = new LantavoScannerStatus
                                    {
                                      HardwareState = ready ? LantavoScannerHardwareStateValue.Ready : LantavoScannerHardwareStateValue.Error,
                                      ErrorCode = ready || command.ScannerCommand == LantavoScannerCommand.StopScanner ? 0 : 1,
                                      Message = ready ? command.ScannerCommand.ToString() : "No scanner at " + feeder,
                                      DocumentInserted = NextDocument(command.ScannerInfo) != null
                                    };

      // The status reply is the final reply of a scanner command.
      Send(new LantavoIpcReplyScannerStatus(status, command.Info));
    }

    private void Scan(LantavoIpcCommandScan command)
    {
      string document = NextDocument(command.ScannerInfo);
      if (document == null)
      {
        throw new InvalidOperationException("No document inserted in the scanner.");
      }

      LantavoStandInImage image = LantavoStandInImage.Load(document);
      SendGraphicsData(image, command.Info);
      image.SavePpm(command.OutputFileName);
      File.Delete(document);
      Send(new LantavoIpcReplyCommandFinished(!IsInterrupted(command.Info), WriteLog(command.Info, string.Format(CultureInfo.InvariantCulture, "Scanned {0}: {1}x{2} px at {3} dpi", Path.GetFileName(document), image.Width, image.Height, image.Dpi)), command.Info));
    }

    /// <summary>
    /// Puts the additional border (white) around the scan and writes it; an append puts the scan
    /// below what the output file already holds.
    /// </summary>
    private void ScanProcessing(LantavoIpcCommandScanProcessing command)
    {
      LantavoStandInImage scan = LantavoStandInImage.Load(command.InputFile);
      LantavoMillimeterBorder border = command.AdditionalBorder ?? new LantavoMillimeterBorder();
      int left = LantavoStandInImage.MillimeterToPixel(border.Left, scan.Dpi);
      int top = LantavoStandInImage.MillimeterToPixel(border.Top, scan.Dpi);
      int right = LantavoStandInImage.MillimeterToPixel(border.Right, scan.Dpi);
      int bottom = LantavoStandInImage.MillimeterToPixel(border.Bottom, scan.Dpi);
      LantavoStandInImage previous = command.DoAppend && File.Exists(command.OutputFile) ? LantavoStandInImage.Load(command.OutputFile) : null;
      int width = Math.Max(scan.Width + left + right, previous?.Width ?? 0);
      int offset = previous?.Height ?? 0;
      LantavoStandInImage result = new LantavoStandInImage(width, offset + top + scan.Height + bottom, scan.Dpi);
      result.Fill(255, 255, 255);
      if (previous != null)
      {
        Paste(previous, result, 0, 0);
      }

      Paste(scan, result, left, offset + top);
      Send(new LantavoIpcReplyProgress(50, command.Info));
      result.SavePpm(command.OutputFile);
      Send(new LantavoIpcReplyCommandFinished(true, WriteLog(command.Info, string.Format(CultureInfo.InvariantCulture, "Scan processing {0} -> {1}: {2}x{3} px", command.InputFile, command.OutputFile, result.Width, result.Height)), command.Info));
    }

    private static void Paste(LantavoStandInImage source, LantavoStandInImage target, int left, int top)
    {
      for (int y = 0; y < source.Height; y++)
      {
        Buffer.BlockCopy(source.Rgb, y * source.Width * 3, target.Rgb, (((top + y) * target.Width) + left) * 3, source.Width * 3);
      }
    }
  }
}
