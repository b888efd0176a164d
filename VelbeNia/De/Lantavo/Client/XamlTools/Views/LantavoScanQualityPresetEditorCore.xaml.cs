using System.Windows;
using De.Lantavo.Common.Model;
using System.Linq.Expressions;
using System.Windows.Controls;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Interaction logic for LantavoScanQualityPresetEditorCore.xaml
    /// </summary>
    public partial class LantavoScanQualityPresetEditorCore
        : LantavoEntryEditorWithTypeAndNameCore<LantavoScanQualityPreset>
    {
        #region Constructors

        /// <summary>
        /// Shows the two mode switches of a scan quality preset as read-only On/Off columns next to
        /// the shared type and name columns. Both flags sit directly on the preset, so a single
        /// property level is enough and only the bool type argument is given. OnOffBinding turns
        /// true and false into display text, so the columns never show a bare boolean.
        /// </summary>
        public LantavoScanQualityPresetEditorCore()
            : base(
                resourceKeyForTitle: nameof(LantavoEditorResources.Editor_ScanQualityPreset_Title), 
                entryTypeName: "Scan Quality Preset",
                dataGridFieldLayout:CreateDataGridFieldLayoutWithTypeAndName(
                    new FieldInfoDictionary
                    {
                        { "ColorActive",
                            FieldInfo<bool>(
                                isEditable: false,
                                createBindingForXamlFile: PathBindingConstructor<OnOffBinding>(), 
                                firstLevelPropertyExpression: x => x.ColorActive)
                        }, 
                        { "BlackAndWhiteOrGrayActive",
                            FieldInfo<bool>(
                                isEditable: false,
                                createBindingForXamlFile: PathBindingConstructor<OnOffBinding>(), 
                                firstLevelPropertyExpression: x => x.BlackAndWhiteOrGrayActive)
                        }, 
                    }
                    ))
        {
            // Runs after the base constructor so that the XAML binds to the layout and title
            // passed above.
            InitializeComponent();
        }

        #endregion
    }

    #region Window

    /// <summary>
    /// Interaction logic for LantavoScanQualityPresetEditorWindow.xaml
    /// </summary>
    public sealed partial class LantavoScanQualityPresetEditorWindow
        : LantavoEntryEditorWindow<LantavoScanQualityPreset, LantavoScanQualityPresetEditorCore>
    {
        #region Constructors

        /// <summary>
        /// Creates a DETACHED editor (the preset administration receiver of the program does). This window is required to make
        /// data binding and popup menus available in the embedded editor without the need for
        /// specifying the complete set of required resource templates.
        /// </summary>
        public LantavoScanQualityPresetEditorWindow()
        {
        }

        #endregion
    }

    #endregion
}
