/*
 * Declares one operation that runs scan accounting for a job item.
 */
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoScanAccountingController
    {
        void DoScanAccounting(LantavoJobItem jobItem);
    }
}
