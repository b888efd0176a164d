/*
 * Pairs a query returning the last activity time with a printer power-state change notice.
 */
using System;

namespace De.Lantavo.Common
{
    public interface ILantavoServiceCallbackPowerManagement
    {
        #region power-management
        DateTime ServiceCallbackRequestLastActivityDateTime();
        void ServiceCallbackPrinterPowerStateChanged(LantavoPrinterPowerState printerPowerState);
        #endregion power-management
    }
}
