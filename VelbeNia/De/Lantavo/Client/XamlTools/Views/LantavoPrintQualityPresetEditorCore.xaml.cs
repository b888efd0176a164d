/*
 * Configures a print quality preset editor whose grid layout adds the color space and print mode
 * tag columns to the type and name fields.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools.ViewModels;
using System.Linq.Expressions;

namespace De.Lantavo.Client.XamlTools.Views
{
    public partial class LantavoPrintQualityPresetEditorCore : LantavoEntryEditorWithTypeAndNameCore<LantavoPrintQualityPreset>
    {
        /// <summary>
        /// The color space enum is shown by name, while the tag entry selects both the tag and its
        /// DisplayName and has its own header key.
        /// </summary>
        public LantavoPrintQualityPresetEditorCore()
            : base("Editor_PrintQualityPreset_Title", "Print Quality Preset", CreateDataGridFieldLayoutWithTypeAndName(new FieldInfoDictionary()
            {
                { "ColorManagementColorSpace", FieldInfo<LantavoColorManagementColorSpace>(0, null, PathBindingConstructor<NameForEnumBinding>(), x => x.ColorManagementColorSpace) },
                { "PrintModeTag", FieldInfo<LantavoTag, string>(0, "PrintQualityPreset_PrintModeTag_Header", PathBindingConstructor<DisplayNameBinding>(-1), x => x.PrintModeTag, x => x.PrintModeTag.DisplayName) }
            }, false))
        {
            this.InitializeComponent();
        }

    }
}
