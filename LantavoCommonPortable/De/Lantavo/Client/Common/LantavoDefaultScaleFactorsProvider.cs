using System;
using System.Collections.Generic;
using System.Linq;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The default scale factors: the steps between the ISO 216 sizes (each a factor of the square
    /// root of two) from A-size/4 up to four times, in ascending order.
    /// </summary>
    public sealed class LantavoDefaultScaleFactorsProvider : ILantavoScaleFactorsProvider
    {
        private static readonly double[] _scaleFactors =
            Enumerable.Range(-4, 9).Select(step => Math.Round(Math.Pow(Math.Sqrt(2.0), step), 4)).ToArray();

        public IEnumerable<double> ScaleFactors => _scaleFactors;
    }
}
