using System;
using System.Windows;
using System.Windows.Controls;

using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.DataPresenter;   // DataRecord for IsSelected.

using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Generic base class for a value editor derived from the generic value editor.
    /// </summary>
    /// <remarks>
    /// Clicking the embedded control (Thumb trigger [?], formatch button) makes the control selected (not in edit mode), 
    /// but it is not the selected row. This has to be solved be handling some events. 
    /// 
    /// The following idea is from the forum of Infragistics:
    ///     We also have the possibility to access the hosting DataRecord through the DataContext 
    ///     property of the ValueEditor.
    /// If the control has lost focus additionally the editor has to be taken out of edit mode.
    /// </remarks>
    public class LantavoTemplatedValueEditor<T> : ValueEditor
    {
        /// <summary>
        /// Constructor allows only instances of derived types.
        /// </summary>
        /// <remarks>
        /// The purpose for the parameters are these steps:
        /// (a) Put the name of the type T (in C# syntax) into the ValueType property.
        /// (b) Search a ControlTemplate tpl with key 'tplForT' in the resource dictionarys 
        ///     who have been added to the main window (App.xaml or somewhere).
        /// (c) Put tpl into the ControlTemplate property.
        /// Everything else can go in OnLoad() like in the base class example.
        /// </remarks>
        protected LantavoTemplatedValueEditor(Object keyForControlTemplate)
        {
            // ValueType must stay equal to T so it agrees with CanEditType and CanRenderType,
            // which accept only T.
            ValueType = typeof(T);
            ControlTemplate tpl 
                = Application.Current.TryFindResource(keyForControlTemplate) as ControlTemplate;
            // A missing template does not stop construction: the editor keeps its default template
            // and only an error is traced.
            if (tpl != null)
            {
                Template = tpl;
            }
            else
            {
                LantavoTracer.TraceError("No ControlTemplate with key '{0}'.", keyForControlTemplate);
            }
            // Both handlers are attached here so every derived editor gets row selection and
            // leaves edit mode on focus loss without registering anything itself.
            EditModeEnded += Own_EditModeEnded;
            IsKeyboardFocusWithinChanged += Own_IsKeyboardFocusWithinChanged;
        }

        /// <summary>
        /// Test if LantavoTemplatedValueEditor can edit the data type parameter.
        /// </summary>
        /// <param name="type">the data type</param>
        /// <returns>true, if the data type can be edited by the LantavoTemplatedValueEditor</returns>
        public override bool CanEditType(Type type)
        {
            // Only an exact match is accepted; subclasses of T or a nullable form of T are
            // rejected.
            return type == typeof(T);
        }

        /// <summary>
        /// Test if LantavoTemplatedValueEditor can display the data type parameter.
        /// </summary>
        /// <param name="type">the data type</param>
        /// <returns>true, if the data type can be displayed by the LantavoTemplatedValueEditor</returns>
        public override bool CanRenderType(Type type)
        { 
            return CanEditType(type);
        }

        /// <summary>
        /// Handler to set the IsSelected propety of the owner DataRecord.
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">EditModeEndedEventArgs, used for asserting the owner</param>
        private void Own_EditModeEnded(Object sender, EditModeEndedEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            // Edit-mode-ended events raised by other sources are marked handled, so only this
            // editor's own edit end selects the row.
            if (e.OriginalSource != this)
            {
                e.Handled = true;
                return;
            }
            // Inside a grid cell the DataContext is the hosting DataRecord; in any other context
            // nothing is selected.
            if (DataContext is DataRecord dataRecord)
            {
                dataRecord.IsSelected = true;
            }
        }

        /// <summary>
        /// Handler to deactivate the edit mode
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void Own_IsKeyboardFocusWithinChanged(Object sender, DependencyPropertyChangedEventArgs e)
        { 
            // Edit mode ends only when focus leaves the editor and everything in its template.
            // Moving focus between inner parts keeps it open.
            if (!IsKeyboardFocusWithin)
            {
                IsInEditMode = false;
            }
        }
    }
}
