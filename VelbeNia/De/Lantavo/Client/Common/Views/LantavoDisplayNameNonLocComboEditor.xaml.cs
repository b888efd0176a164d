namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Display-name combo editor whose look comes entirely from three resource keys passed to the
    /// base editor; those keys must exist in the application resources.
    /// </summary>
    public class LantavoDisplayNameNonLocComboEditor : LantavoComboEditor
    {
        /// <summary>
        /// Initializes a new instance of the LantavoDisplayNameNonLocComboEditor class.
        /// </summary>
        public LantavoDisplayNameNonLocComboEditor()
            : base("PrinolorJobCreatorTextComboEditorStyle",
                   "DisplayNameNonLocComboEditorComboBoxStyle",
                   "DisplayNameNonLocComboEditorDisplayTemplate")
        {
        }
    }
}
