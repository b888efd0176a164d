/*
 * Page editor whose content comes from the template key passed to the base.
 */
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Views {
	public class LantavoPageAnchorEditor : LantavoTemplatedValueEditor<LantavoJobPage> {
		public LantavoPageAnchorEditor()
			: base("PageAnchorEditorTemplate") {
		}
	}
}
