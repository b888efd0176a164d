using System.Collections.Generic;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Holds idle times per power state.
    /// </summary>
    [CollectionDataContract(Name = "PowerSaveIdleDictionary", ItemName = "Item")]
    public class LantavoIdleTimeDictionary : Dictionary<LantavoPrinterPowerState, LantavoIdleTimeEntry>
    {
    }
}
