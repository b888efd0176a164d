/*
 * Holds the print-set submit and test callbacks, which answer with a nullable bool, and the
 * print-job interruption notice.
 */
namespace De.Lantavo.Common
{
    public interface ILantavoServiceCallbackPrintServiceJob
    {
        #region print-service
        #region job
        bool? OnServiceSubmitPrintSet(LantavoPrintSetReceivedEventArgs e);
        bool? OnServiceTestSubmitPrintSet(LantavoPrintSetTestEventArgs e);
        void OnServiceInterruptPrintJobProcessing(LantavoPrintJobInterruptedEventArgs e);
        #endregion
        #endregion print-service
    }
}
