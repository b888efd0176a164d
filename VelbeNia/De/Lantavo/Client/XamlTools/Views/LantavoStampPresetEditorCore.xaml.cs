using System.Windows;
using De.Lantavo.Common.Model;
using System.Linq.Expressions;
using System.Windows.Controls;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Interaction logic for LantavoStampPresetEditorCore.xaml
    /// </summary>
    public partial class LantavoStampPresetEditorCore
        : LantavoEntryEditorWithTypeAndNameCore<LantavoStampPreset>
    {
        #region Constructors

        /// <summary>
        /// Passes the title resource key, the type name and the layout by position, in the same
        /// order as the named arguments of the other preset editors. The three read-only columns
        /// read text, angle and font height from the preset's Setting in two levels. No binding
        /// constructor is passed, so these values take whatever default display the base gives
        /// them, unlike the enum and On/Off columns of the other editors.
        /// </summary>
        public LantavoStampPresetEditorCore()
            : base(nameof(LantavoEditorResources.Editor_StampPreset_Title),
                   "Stamp Preset",
                   CreateDataGridFieldLayoutWithTypeAndName(
                       new FieldInfoDictionary
                       {
                           { "TextContent", FieldInfo<LantavoStampSetting, string>(
                                   isEditable: false, 
                                   firstLevelPropertyExpression: x => x.Setting,
                                   secondLevelPropertyExpression: x => x.Setting.TextContent) }, 
                           { "Angle", FieldInfo<LantavoStampSetting, double>(
                                   isEditable: false,  
                                   firstLevelPropertyExpression: x => x.Setting,
                                   secondLevelPropertyExpression: x => x.Setting.Angle) }, 
                           { "TextFontHeight", FieldInfo<LantavoStampSetting, double>(
                                   isEditable: false,     
                                   firstLevelPropertyExpression: x => x.Setting,
                                   secondLevelPropertyExpression: x => x.Setting.TextFontHeight) }, 
                       }))
        {
            // Loads the XAML only after the base has received its title and field layout.
            InitializeComponent();
        }

        #endregion
    }

    #region Window

    /// <summary>
    /// Interaction logic for LantavoStampPresetEditorWindow.xaml
    /// </summary>
    public sealed partial class LantavoStampPresetEditorWindow
        : LantavoEntryEditorWindow<LantavoStampPreset, LantavoStampPresetEditorCore>
    {
        #region Constructors

        /// <summary>
        /// Creates a DETACHED editor (the preset administration receiver of the program does). This
        /// window is required to make data binding and popup menus available in the embedded editor
        /// without the need for specifying the complete set of required resource templates.
        /// </summary>
        public LantavoStampPresetEditorWindow()
        {
        }

        #endregion
    }

    #endregion
}
