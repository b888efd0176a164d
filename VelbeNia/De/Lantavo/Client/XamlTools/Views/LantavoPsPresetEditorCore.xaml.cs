/*
 * Configures a PostScript preset editor whose grid layout adds dither mode and apply transparency
 * columns to the type and name fields.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools.ViewModels;
using System.Linq.Expressions;

namespace De.Lantavo.Client.XamlTools.Views
{
    public partial class LantavoPsPresetEditorCore : LantavoEntryEditorWithTypeAndNameCore<LantavoPsPreset>
    {

        /// <summary>
        /// Both entries first select the Setting object, then its nested member; DitherMode is
        /// shown by enum name and the ApplyTransparency flag through an on/off binding.
        /// </summary>
        public LantavoPsPresetEditorCore()
            : base("Editor_PostScriptPreset_Title", "PS Preset", CreateDataGridFieldLayoutWithTypeAndName(new FieldInfoDictionary()
                {
                     { "DitherMode", FieldInfo<LantavoPsSetting, LantavoPostscriptDitherModeEx>(0, null, PathBindingConstructor<NameForEnumBinding>(), x=>x.Setting, x=>x.Setting.DitherMode) },
                     { "ApplyTransparency", FieldInfo<LantavoPsSetting, bool>(0, null, PathBindingConstructor<OnOffBinding>(), x=>x.Setting, x=>x.Setting.ApplyTransparency) },
                }, false))
        {
            this.InitializeComponent();
        }
    }
}
