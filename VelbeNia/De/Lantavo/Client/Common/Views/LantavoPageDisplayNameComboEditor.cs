/*
 * Templated page editor that exposes three dependency properties for its template: NullText, which
 * defaults to an empty string, plus Item and Items, which are registered through the VelbeNia
 * helper. The template key "PageDisplayNameComboEditorTemplate" is passed to the base editor.
 */
using System;
using System.Collections;
using System.Linq.Expressions;
using System.Windows;

using De.Lantavo.Client.XamlTools;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Views {
	public class LantavoPageDisplayNameComboEditor : LantavoTemplatedValueEditor<LantavoJobPage> {
		public static readonly DependencyProperty NullTextProperty = DependencyProperty.Register("NullText", typeof(String), typeof(LantavoPageDisplayNameComboEditor), new PropertyMetadata(String.Empty));
		/// <summary>
		/// Because NullText is stored in a dependency property, it can be set through styles,
		/// templates or bindings as well as directly.
		/// </summary>
		public String NullText { get => (String)this.GetValue(LantavoPageDisplayNameComboEditor.NullTextProperty); set => this.SetValue(LantavoPageDisplayNameComboEditor.NullTextProperty, value); }

		public static readonly DependencyProperty ItemProperty = VelbeNia.RegisterDependencyProperty<LantavoPageDisplayNameComboEditor, Object>(x => x.Item, null, true, null);
		public Object Item { get => this.GetValue(LantavoPageDisplayNameComboEditor.ItemProperty); set => this.SetValue(LantavoPageDisplayNameComboEditor.ItemProperty, value); }

		public static readonly DependencyProperty ItemsProperty = VelbeNia.RegisterDependencyProperty<LantavoPageDisplayNameComboEditor, IEnumerable>(x => x.Items, null, false, null);
		public IEnumerable Items { get => (IEnumerable)this.GetValue(LantavoPageDisplayNameComboEditor.ItemsProperty); set => this.SetValue(LantavoPageDisplayNameComboEditor.ItemsProperty, value); }

		public LantavoPageDisplayNameComboEditor()
			: base("PageDisplayNameComboEditorTemplate") {
		}
	}
}
