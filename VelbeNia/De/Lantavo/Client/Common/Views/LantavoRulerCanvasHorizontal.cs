/*
 * Ruler canvas fixed to horizontal orientation, with all drawing inherited.
 */
using System.Windows.Controls;

namespace De.Lantavo.Client.Common.Views
{
    public class LantavoRulerCanvasHorizontal : LantavoRulerCanvasBase
    {
        public LantavoRulerCanvasHorizontal()
            : base(Orientation.Horizontal)
        { }
    }
}
