/*
 * Extends the Infragistics combo editor so that its drop-down button shows only while editing,
 * editing ends as soon as the value changes, and ending an edit selects the record the editor is
 * bound to. Both behaviours rest on event handlers attached in the public constructor, which the
 * protected constructor runs first, before it applies any looked-up styles.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

using De.Lantavo.Common;

using Events= Infragistics.Windows.Editors.Events;
#endregion // Using Directives

namespace De.Lantavo.Client.Common.Views
{
	public class LantavoComboEditor:XamComboEditor
	{
		/// <summary>
		/// Set to true in the constructor; set it to false to let the user keep editing after
		/// picking a value.
		/// </summary>
		public bool EndEditModeWhenValueChanged
		{
			get;
			set;
		}

		public LantavoComboEditor()
		{
			this.DropDownButtonDisplayMode= DropDownButtonDisplayMode.OnlyInEditMode;

			this.EndEditModeWhenValueChanged= true;

			this.ValueChanged+= new RoutedPropertyChangedEventHandler<Object>( this.Own_ValueChanged);
			this.EditModeEnded+= new EventHandler<Events.EditModeEndedEventArgs>( this.Own_EditModeEnded);
		}

		/// <summary>
		/// Each key is optional: a null key is skipped, and a resource that is missing or of the
		/// wrong type is traced as an error while the current style or template stays.
		/// </summary>
		protected LantavoComboEditor( Object keyForEditorStyle, Object keyForComboBoxStyle, Object keyForControlTemplate):this()
		{
			if( keyForEditorStyle != null)
			{
				Style editorStyle= Application.Current.TryFindResource( keyForEditorStyle) as Style;
				if( editorStyle != null)
				{
					this.Style= editorStyle;
				}
				else
				{
					LantavoTracer.TraceError( "No EditorStyle with key '{0}'.", keyForEditorStyle);
				}
			}

			if( keyForComboBoxStyle != null)
			{
				Style comboBoxStyle= Application.Current.TryFindResource( keyForComboBoxStyle) as Style;
				if( comboBoxStyle != null)
				{
					this.ComboBoxStyle= comboBoxStyle;
				}
				else
				{
					LantavoTracer.TraceError( "No ComboBoxStyle with key '{0}'.", keyForComboBoxStyle);
				}
			}

			if( keyForControlTemplate != null)
			{
				ControlTemplate controlTemplate= Application.Current.TryFindResource( keyForControlTemplate) as ControlTemplate;
				if( controlTemplate != null)
				{
					this.Template= controlTemplate;
				}
				else
				{
					LantavoTracer.TraceError( "No ControlTemplate with key '{0}'.", keyForControlTemplate);
				}
			}
		}

		private void Own_ValueChanged( Object sender, RoutedPropertyChangedEventArgs<Object> e)
		{
			if( this.IsInEditMode && this.EndEditModeWhenValueChanged)
			{
				this.EndEditMode( true, true);
			}
		}

		private void Own_EditModeEnded( Object sender, Events.EditModeEndedEventArgs e)
		{
			// Any DataContext other than a DataRecord is ignored, so nothing is selected.
			DataRecord dataRecord= this.DataContext as DataRecord;
			if( dataRecord != null)
			{
				dataRecord.IsSelected= true;
			}
		}
	}
}
