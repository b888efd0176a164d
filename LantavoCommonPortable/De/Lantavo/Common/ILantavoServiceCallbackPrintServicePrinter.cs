/*
 * Groups the printer add, delete and update notices with the host printer function and counter
 * reset calls, each taking one event-args object, matching the full callback contract, where all
 * of them are one-way.
 */
namespace De.Lantavo.Common
{
    public interface ILantavoServiceCallbackPrintServicePrinter
    {
        #region print-service
        #region hostprinter
        void OnServiceAddPrinter(LantavoPrinterChangedEventArgs e);
        void OnServiceDeletePrinter(LantavoPrinterDeletedEventArgs e);
        void OnServiceUpdatePrinter(LantavoPrinterChangedEventArgs e);
        #endregion
        #region printerfunction
        #region hostprinter
        void OnServiceExecuteHostPrinterFunction(LantavoHostPrinterFunctionEventArgs e);
        void OnServiceExecuteHostPrinterResetCounter(LantavoHostPrinterResetCounterEventArgs e);
        #endregion
        #endregion
        #endregion print-service
    }
}
