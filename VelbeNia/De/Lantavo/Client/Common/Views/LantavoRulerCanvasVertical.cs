/*
 * Vertical ruler canvas that publicly exposes the protected option to draw labels rotated instead
 * of stacked.
 */
using System.Windows.Controls;

namespace De.Lantavo.Client.Common.Views
{
    public class LantavoRulerCanvasVertical : LantavoRulerCanvasBase
    {
        public bool RotateLabels
        {
            get { return RotateVerticalLabels; }
            set { RotateVerticalLabels = value; }
        }

        public LantavoRulerCanvasVertical()
            : base(Orientation.Vertical)
        { }
    }
}
