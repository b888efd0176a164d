namespace De.Lantavo.Common.Model
{
  using System.Globalization;
  using System.Runtime.Serialization;

  /// <summary>
  /// What the printer reported back after a print job was sent by the graphics engine.
  /// </summary>
  [DataContract]
  public class LantavoPrinterReturnInfo
  {
    /// <summary>
    /// Identifier the printer gave the job.
    /// </summary>
    [DataMember]
    public string PrinterJobId { get; set; }

    /// <summary>
    /// Number of pages sent.
    /// </summary>
    [DataMember]
    public int PagesPrinted { get; set; }

    /// <summary>
    /// Number of bytes sent to the printer.
    /// </summary>
    [DataMember]
    public long BytesSent { get; set; }

    /// <summary>
    /// Length of media used in millimeters.
    /// </summary>
    [DataMember]
    public double MediaLengthUsed { get; set; }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "PrinterJobId={0}, Pages={1}, Bytes={2}, MediaLength={3}mm", PrinterJobId, PagesPrinted, BytesSent, MediaLengthUsed);
    }
  }
}
