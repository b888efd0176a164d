/*
 * Binds several state paths of a printer, and in one variant the scanner state as well, into one
 * localized status string. Both bindings use the same converter type: it is built with true when
 * the scanner entry is included and with false when it is not. Each class keeps one static
 * converter for all its instances. The path callbacks list the sources in a fixed order, which
 * gives each value its position in the converter's input array.
 */
using System;
using System.Windows.Data;
using De.Lantavo.Client.Common.Converters;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Common.Localization
{
    public sealed class PrinterScannerStateBinding : LantavoPathBaseBinding
    {
        static readonly IMultiValueConverter _converter = new LantavoPrinterStateToPrinterStateStringConverter(true);

        /// <summary>
        /// Eleven entries are built from the binding's path. The last entry, ScannerStateInfo, is
        /// made without it.
        /// </summary>
        static readonly Func<string, Tuple<BindingMode, string>[]> _pathCallback = path
            => new[]
            {
                MakePathInfo(path, "State", "Errors"),
                MakePathInfo(path, "State", "Warnings"),
                MakePathInfo(path, "State", "Activities"),
                MakePathInfo(path, "Folder.State.Errors"),
                MakePathInfo(path, "Folder.State.Activities"),
                MakePathInfo(path, "Stacker.State.Errors"),
                MakePathInfo(path, "PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.CodeError"),
                MakePathInfo(path, "PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.CodeDoorOpen"),
                MakePathInfo(path, "PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.CodePaperJam"),
                MakePathInfo(path, "PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.CodeOpCallWarning"),
                MakePathInfo(path, "PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.CodeOpCallToner"),
                MakePathInfo("ScannerStateInfo"),
            };


        public PrinterScannerStateBinding()
            : base(_pathCallback, CurrentCultureBindingOneWay)
        {
            Converter = _converter;
        }

    }
    /// <summary>
    /// Printer-only counterpart of PrinterScannerStateBinding.
    /// </summary>
    public sealed class PrinterStateBinding : LantavoPathBaseBinding
    {
        static readonly IMultiValueConverter _converter = new LantavoPrinterStateToPrinterStateStringConverter(false);

        /// <summary>
        /// These are the same entries in the same order as the printer-and-scanner list, minus the
        /// scanner entry, so the converter receives eleven values.
        /// </summary>
        static readonly Func<string, Tuple<BindingMode, string>[]> _pathCallback = path
            => new[]
            {
                MakePathInfo(path, "State", "Errors"),
                MakePathInfo(path, "State", "Warnings"),
                MakePathInfo(path, "State", "Activities"),
                MakePathInfo(path, "Folder.State.Errors"),
                MakePathInfo(path, "Folder.State.Activities"),
                MakePathInfo(path, "Stacker.State.Errors"),
                MakePathInfo(path, "PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.CodeError"),
                MakePathInfo(path, "PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.CodeDoorOpen"),
                MakePathInfo(path, "PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.CodePaperJam"),
                MakePathInfo(path, "PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.CodeOpCallWarning"),
                MakePathInfo(path, "PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.CodeOpCallToner"),
            };

        public PrinterStateBinding()
            : base(_pathCallback, CurrentCultureBindingOneWay)
        {
            Converter = _converter;
        }
    }
}
