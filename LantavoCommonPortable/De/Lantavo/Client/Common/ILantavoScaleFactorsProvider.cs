using System.Collections.Generic;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The scale factors offered for scaling a job (1.0 = 100 %).
    /// </summary>
    public interface ILantavoScaleFactorsProvider
    {
        IEnumerable<double> ScaleFactors { get; }
    }
}
