using System;
using System.Runtime.Serialization;

// Enums of the job model that their callers reach through the namespace De.Lantavo.Common.
namespace De.Lantavo.Common
{
    /// <summary>
    /// Kinds of a job (flags). Colour-allowed kinds are ColorPrinting, ColorCopying and ColorScanning (112).
    /// Print, Copy and Scan cover the monochrome and the colour kind of each.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoJobTypes
    {
        [EnumMember] None = 0,
        [EnumMember] Printing = 1,
        [EnumMember] Scanning = 2,
        [EnumMember] Copying = 4,
        [EnumMember] Template = 8,
        [EnumMember] ColorPrinting = 16,
        [EnumMember] ColorCopying = 32,
        [EnumMember] ColorScanning = 64,
        [EnumMember] Fax = 1 << 7,
        [EnumMember] EMail = 1 << 8,
        [EnumMember] Pull = 1 << 9,
        [EnumMember] FMC = 1 << 10,
        [EnumMember] Cleaning = 1 << 11,
        [EnumMember] File = 1 << 12,
        [EnumMember] ClipboardText = 1 << 13,
        [EnumMember] HpKipPrint = 1 << 14,
        [EnumMember] HpKipScan = 1 << 15,
        [EnumMember] HpKipCopy = 1 << 16,
        [EnumMember] MachineTransferPrint = 1 << 17,
        [EnumMember] PrintOpenApi = 1 << 18,
        [EnumMember] CopyOpenApi = 1 << 19,
        [EnumMember] PrintTargetImageFile = 1 << 20,
        [EnumMember] Duplex = 1 << 21,
        [EnumMember] IsEngineJob = 1 << 22,
        [EnumMember] DirectDeliveryJobs = 1 << 23,

        // the names callers use for the same kinds
        Undefined = None,
        Unspecified = None,
        NormalPrint = Printing,
        MonoPrintJob = Printing,
        ColorPrint = ColorPrinting,
        ColorPrintJob = ColorPrinting,
        MonoCopyJob = Copying,
        ColorCopyJob = ColorCopying,
        Print = Printing | ColorPrinting,
        PrintJob = Print,
        Copy = Copying | ColorCopying,
        CopyJob = Copy,
        Scan = Scanning | ColorScanning,
        Monochrome = Printing | Copying | Scanning,
        Color = ColorPrinting | ColorCopying | ColorScanning,
        RegularJobs = Print | Copy | Scan,
    }

    /// <summary>
    /// Rotation of a page or print. Callers name the same angles differently (Rotate90, R90,
    /// Rot90cw, Ninety …); those names are aliases of the one value.
    /// </summary>
    [DataContract]
    public enum LantavoRotation
    {
        [EnumMember] Rotation0 = 0,
        [EnumMember] Rotation90 = 1,
        [EnumMember] Rotation180 = 2,
        [EnumMember] Rotation270 = 3,
        /// <summary>Rotated as it fits best.</summary>
        [EnumMember] Auto = 4,
        /// <summary>Not rotated by the user: the page keeps the orientation it comes with.</summary>
        [EnumMember] NoRotation = 5,
        /// <summary>The values differ across a selection.</summary>
        [EnumMember] ToBeDefined = 6,

        Rotate0 = Rotation0, R0 = Rotation0, Rot0 = Rotation0, Create0 = Rotation0,
        Rotate90 = Rotation90, R90 = Rotation90, Rot90cw = Rotation90, Ninety = Rotation90, Rotate90Degrees = Rotation90,
        Rotate180 = Rotation180, R180 = Rotation180, Rot180 = Rotation180,
        Rotate270 = Rotation270, R270 = Rotation270, Rot90ccw = Rotation270, MinusNinety = Rotation270, Rotate270Degrees = Rotation270, Left = Rotation270,
        r0 = Rotation0, r90 = Rotation90, r180 = Rotation180, r270 = Rotation270,
        RotateAutomatic = Auto, Automatic = Auto,
        RotateNone = NoRotation, DeviceDefault = NoRotation, RotateNo = NoRotation,
        Undefined = ToBeDefined,
    }

    /// <summary>Mirroring of an output.</summary>
    [Flags]
    [DataContract]
    public enum LantavoMirroring
    {
        [EnumMember] None = 0,
        [EnumMember] Horizontal = 1,
        [EnumMember] Vertical = 2,
        [EnumMember] Both = Horizontal | Vertical,
        /// <summary>The values differ across a selection.</summary>
        [EnumMember] ToBeDefined = 4,

        NoMirroring = None,
        MirrorHorizontal = Horizontal,
        MirrorVertical = Vertical,
        Undefined = ToBeDefined,
    }

    [Flags]
    [DataContract]
    public enum LantavoImageDataOutputFormat
    {
        [EnumMember] None = 0,
        [EnumMember] Tiff = 1,
        [EnumMember] Jpeg = 2,
        [EnumMember] Pdf = 4,
        [EnumMember] PdfA = 8,
        [EnumMember] Cal = 16,
        [EnumMember] Dwf = 32,
        [EnumMember] PNG = 64,
        [EnumMember] XPS = 128,
        [EnumMember] XML = 256,
        [EnumMember] SearchablePdf = 512,
        [EnumMember] Svg = 1024,
        [EnumMember] Bmp = 2048,
        [EnumMember] Cin = 4096,
        [EnumMember] Cmp = 8192,
        [EnumMember] ColorSep = 16384,
        [EnumMember] Gz = 32768,

        TIFF = Tiff, JPEG = Jpeg, Jpg = Jpeg, PDF = Pdf,
    }

    [DataContract]
    public enum LantavoFileCompressionMethod
    {
        [EnumMember] Undefined = 0,
        [EnumMember] None = 1,
        [EnumMember] G4 = 2,
        [EnumMember] RLC = 3,
        [EnumMember] LZW = 4,
        [EnumMember] Deflate = 5,
        [EnumMember] Jpeg = 6,
        [EnumMember] Jpeg2000 = 7,
        [EnumMember] Unpacked = 8,
        [EnumMember] Rl1 = 9,
        [EnumMember] Rl4 = 10,
        [EnumMember] Rl8 = 11,
        [EnumMember] Jbig2 = 12,
        [EnumMember] Mask = 13,

        Jpg = Jpeg,
    }
}
