/*
 * Sets up the page-size editor by handing its generic type-and-name editor base a title resource
 * key, the entry name "PageSize" and a data-grid field layout, then loads the XAML. All editing
 * behaviour lives in the base class; this class only decides which columns the grid shows and how
 * each one is bound.
 */
#region USINGS

using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.AdministrationParameters;
using De.Lantavo.Client.Common.Commands;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.Views;
using De.Lantavo.ServiceInterface;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Input;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

#endregion USINGS

namespace De.Lantavo.Client.XamlTools.Views
{
	#region LantavoPageSizeEditorCore

	/// <summary>
	/// Interaction logic for LantavoPageSizeEditorCore.xaml
	/// </summary>
	public partial class LantavoPageSizeEditorCore : LantavoEntryEditorWithTypeAndNameCore<LantavoPageSizeHelper>
	{
		#region Construction and Destruction

		/// <summary>
		/// The layout has five columns. Category and Group pass 1 and 2 with header resource keys,
		/// while Name, Width and Height pass 0 and no header. For Category and Group, each lambda
		/// adds one step of a path through PageSizeGroupHelper, ending at a DisplayName. Names are
		/// bound with DisplayNameBinding, and the two double lengths use LengthStringBinding.
		/// </summary>
		public LantavoPageSizeEditorCore() : base("Editor_PageSize_Title", "PageSize", CreateDataGridFieldLayout(new FieldInfoDictionary()
		{
			{"Category", FieldInfo<LantavoPageSizeGroupHelper, LantavoPageSizeMainGroup, string>(1, "_EditorString_PageSizeCategory_Header", PathBindingConstructor<DisplayNameBinding>(),
				x => x.PageSizeGroupHelper, x => x.PageSizeGroupHelper.PageSizeMainGroup, x => x.PageSizeGroupHelper.PageSizeMainGroup.DisplayName)},
			{"Group", FieldInfo<LantavoPageSizeGroupHelper, string>(2, "_EditorString_PageSizeGroup_Header", PathBindingConstructor<DisplayNameBinding>(), 
				x => x.PageSizeGroupHelper, x => x.PageSizeGroupHelper.DisplayName)},
			{"Name", FieldInfo<string>(0, null, PathBindingConstructor<DisplayNameBinding>(), x => x.DisplayName)},
			{"Width", FieldInfo<double>(0, null, PathBindingConstructor<LengthStringBinding>(), x => x.Width)},
			{"Height", FieldInfo<double>(0, null, PathBindingConstructor<LengthStringBinding>(), x => x.Height)},

			})) { InitializeComponent(); }


		#endregion Construction and Destruction

	}
	#endregion LantavoPageSizeEditorCore
}
