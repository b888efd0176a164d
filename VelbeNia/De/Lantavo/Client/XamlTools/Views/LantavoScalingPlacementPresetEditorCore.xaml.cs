/*
 * Builds the editor for scaling and placement presets and the window that hosts it. The core
 * constructor hands its base a title resource key, a display name for the entry type and a data
 * grid layout. That layout adds two read-only columns to the type and name columns, and each one
 * reads an enum from the preset's nested Setting object. The window subclass only pairs the preset
 * type with this core; its empty constructor leaves all setup to the generic base window.
 */
using System.Windows;
using De.Lantavo.Common.Model;
using System.Linq.Expressions;
using System.Windows.Controls;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Interaction logic for LantavoScalingPlacementPresetEditorCore.xaml
    /// </summary>
    public partial class LantavoScalingPlacementPresetEditorCore
        : LantavoEntryEditorWithTypeAndNameCore<LantavoScalingPlacementPreset>
    {
        #region Constructors

        /// <summary>
        /// Each column is reached through a three-level path. For "ScaleBy" the levels go from
        /// Setting to Setting.ScalingSetting and then to Setting.ScalingSetting.ScaleBy.
        /// "PlacementMode" does the same through PlacementSetting. Both columns pass isEditable
        /// false and show their enum value through NameForEnumBinding, so the grid displays these
        /// fields but offers no editing of them.
        /// </summary>
        public LantavoScalingPlacementPresetEditorCore()
            : base(
                resourceKeyForTitle: nameof(LantavoEditorResources.Editor_ScalingPlacementPreset_Title),
                entryTypeName: "Scaling and Placement Preset",
                dataGridFieldLayout:CreateDataGridFieldLayoutWithTypeAndName(
                    new FieldInfoDictionary
                    {
                        { "ScaleBy",
                            FieldInfo<
                                LantavoScalingPlacementSetting,
                                LantavoScalingSetting,
                                LantavoScaleBy>(
                                isEditable :false,
                                createBindingForXamlFile: PathBindingConstructor<NameForEnumBinding>(),
                                firstLevelPropertyExpression: x => x.Setting,
                                secondLevelPropertyExpression: x => x.Setting.ScalingSetting,
                                thirdLevelPropertyExpression: x => x.Setting.ScalingSetting.ScaleBy)
                        }, 
                        { "PlacementMode",
                            FieldInfo<
                                LantavoScalingPlacementSetting,
                                LantavoPlacementSetting,
                                LantavoPlacementMode>(
                                isEditable :false,
                                createBindingForXamlFile: PathBindingConstructor<NameForEnumBinding>(),
                                firstLevelPropertyExpression: x => x.Setting,
                                secondLevelPropertyExpression: x => x.Setting.PlacementSetting,
                                thirdLevelPropertyExpression: x => x.Setting.PlacementSetting.PlacementMode)
                        }, 
                    }
                    ))
        {
            // C# runs the base constructor first, so the base has already received the title key,
            // type name and field layout before the XAML content loads here.
            InitializeComponent();
        }

        #endregion
    }

    #region Window

    /// <summary>
    /// Interaction logic for LantavoScalingPlacementPresetEditorWindow.xaml
    /// </summary>
    public sealed partial class LantavoScalingPlacementPresetEditorWindow
        : LantavoEntryEditorWindow<LantavoScalingPlacementPreset, LantavoScalingPlacementPresetEditorCore>
    {
        #region Constructors

        /// <summary>
        /// Creates a DETACHED editor (the preset administration receiver of the program does). This
        /// window is required to make data binding and popup menus available in the embedded editor
        /// without the need for specifying the complete set of required resource templates.
        /// </summary>
        public LantavoScalingPlacementPresetEditorWindow()
        {
        }

        #endregion
    }

    #endregion
}
