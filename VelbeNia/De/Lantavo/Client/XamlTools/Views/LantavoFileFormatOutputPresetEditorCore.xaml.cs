/*
 * Defines the file-format output preset editor, whose grid shows the standard TagType and Name
 * fields plus an ImageDataFormat field built from the Setting and Setting.ImageDataFormat lambdas.
 * That field is displayed by enum name and is not grouped by tag.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Themes;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;


namespace De.Lantavo.Client.XamlTools.Views {
    /// <summary>
    /// Represents a lantavo file format output preset editor core.
    /// </summary>
    public partial class LantavoFileFormatOutputPresetEditorCore : LantavoEntryEditorWithTypeAndNameCore<LantavoFileFormatOutputPreset> {
        /// <summary>
        /// The layout is computed in the base-constructor argument, so it exists before
        /// InitializeComponent runs.
        /// </summary>
        public LantavoFileFormatOutputPresetEditorCore()
            : base("Editor_FileFormatOutputPreset_Title", "Fileformat Preset", CreateDataGridFieldLayoutWithTypeAndName(
                // Field infos just for this type:
                new FieldInfoDictionary {
                    { "ImageDataFormat", FieldInfo((byte)0, "_EditorString_FileFormatFileType", PathBindingConstructor<NameForEnumBinding>(), x => x.Setting, x => x.Setting.ImageDataFormat) }
                }, false)
            ) {
            InitializeComponent();
        }
    }
}
