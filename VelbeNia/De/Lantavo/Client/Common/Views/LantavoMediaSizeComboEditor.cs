using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Editor for a job page's feeder and media size, picked from a list of
    /// LantavoCheckableRollSizeInfoHelper items. Item is kept in step with JobPage in both directions.
    /// </summary>
    public class LantavoMediaSizeComboEditor : ValueEditor
    {
        /// the key to get the control's template from the application's resources
        private const string _keyForControlTemplate = "MediaSizeComboEditorTemplate";

        ///The job page dependency property.
        ///They are also used to set up data binding.
        public static readonly DependencyProperty JobPageProperty = VelbeNia.RegisterDependencyProperty(
            (LantavoMediaSizeComboEditor x) => x.JobPage, null, true, JobPagePropertyChangedCallback);

        /// <summary>
        /// Setting a new page subscribes to its PropertyChanged and unsubscribes from the old one,
        /// so the editor follows later feeder or media size changes.
        /// </summary>
        public LantavoJobPage JobPage
        {
            get { return (LantavoJobPage)GetValue(JobPageProperty); }
            set { SetValue(JobPageProperty, value); }
        }

        ///The item dependency property.
        ///They are also used to set up data binding.
        public static readonly DependencyProperty ItemProperty = VelbeNia.RegisterDependencyProperty(
            (LantavoMediaSizeComboEditor x) => x.Item, null, true, ItemPropertyChangedCallback);

        /// <summary>
        /// Selected roll size entry. Setting a non-null helper writes its feeder type and media
        /// size id back to JobPage. Setting null leaves JobPage unchanged.
        /// </summary>
        public object Item
        {
            get { return GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        ///The items dependency property.
        ///They are also used to set up data binding.
        public static readonly DependencyProperty ItemsProperty = VelbeNia.RegisterDependencyProperty(
            (LantavoMediaSizeComboEditor x) => x.Items, null, false, ItemsPropertyChangedCallback);

        /// <summary>
        /// Only a sequence of LantavoCheckableRollSizeInfoHelper is used for matching. Other collection
        /// types make UpdateItem trace a warning and leave Item unchanged.
        /// </summary>
        public IEnumerable Items
        {
            get { return (IEnumerable)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// Creates a new LantavoMediaSizeComboEditor instance.
        /// </summary>
        public LantavoMediaSizeComboEditor()
        {
            //Display type depends on data type.
            ValueType = typeof(LantavoCheckableRollSizeInfoHelper);

            //Use a special style for normal display.
            ControlTemplate template = Application.Current.TryFindResource(_keyForControlTemplate) as ControlTemplate;
            // With no template found, the control keeps its default template and only an error is
            // traced.
            if (template != null)
            {
                Template = template;
            }
            else
            {
                LantavoTracer.TraceError("No ControlTemplate with key '{0}'.", _keyForControlTemplate);
            }
            //Edit modes for the combo box editor don't end like those for other controls.
            //Fix the problem.
            EditModeEnded += Own_EditModeEnded;
            // Leaving edit mode when keyboard focus moves outside the editor; otherwise the combo
            // could stay in edit mode after the user tabs or clicks away.
            IsKeyboardFocusWithinChanged += Own_IsKeyboardFocusWithinChanged;
        }

        /// <summary>
        /// Only LantavoJobPage values can be edited, so the editor applies to job page cells and
        /// nothing else.
        /// </summary>
        public override bool CanEditType(Type type)
        {
            return type == typeof(LantavoJobPage);
        }

        public override bool CanRenderType(Type type)
        {
            return CanEditType(type);
        }

        /// <summary>
        /// Handles the EditModeEnded event.
        /// If the editor has been left by means of the Enter, Esc or Tab key, EditModeEnded
        /// is raised by an ancestor, not by this editor itself.
        /// Because the XamCombobox (by intention) converts such an event to its own EditModeEnded
        /// event for handling the situation properly, the arguments cannot be used directly.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event data.</param>
        private void Own_EditModeEnded(object sender, Infragistics.Windows.Editors.Events.EditModeEndedEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            // Ends that come from an ancestor are swallowed here, so only the editor's own end
            // selects the record.
            if (e.OriginalSource != this)
            {
                //Events that weren't raised by this editor itself are marked as handled.
                e.Handled = true;
                return;
            }
            // In a data presenter grid the DataContext is the row's record. Selecting it keeps the
            // row selected after editing ends.
            DataRecord record = DataContext as DataRecord;
            if (record != null)
            {
                record.IsSelected = true;
            }
        }

        private void Own_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsKeyboardFocusWithin)
            {
                IsInEditMode = false;
            }
        }

        ///<summary>The items changed callback.</summary>
        private static void ItemsPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LantavoMediaSizeComboEditor editor = d as LantavoMediaSizeComboEditor;
            if (editor != null)
            {
                editor.UpdateItem();
            }
        }

        /// <summary>
        /// Updates the editor's item.
        /// </summary>
        private void UpdateItem()
        {
            // Matching needs both the list and the page. If either is missing, Item is left as it
            // was.
            IEnumerable<LantavoCheckableRollSizeInfoHelper> items = Items as IEnumerable<LantavoCheckableRollSizeInfoHelper>;
            if ((items != null) && (JobPage != null))
            {
                // Match on both feeder type and media size id. The same media size can exist on
                // several feeders.
                LantavoCheckableRollSizeInfoHelper itemToSet = items.FirstOrDefault(
                    x => x.RollSizeInfo.FeederType == JobPage.UnitaryFeederType
                        && x.RollSizeInfo.FeederMediaSizeId == JobPage.UnitaryFeederMediaSizeId
                    );
                // Fallback only for Automatic: retry with the same media size id on PrimaryRoll.
                // Any other unmatched feeder sets Item to null.
                if ((itemToSet == null) && (JobPage.UnitaryFeederType == LantavoFeederType.Automatic))
                {
                    //Allow unitary automatic feed jobs even if they're produced by a pc that doesn't recognize the automatic feeder.
                    //Assume workstation circumstances and work with the primary roll feed by default.
                    itemToSet = items.FirstOrDefault(
                        x => x.RollSizeInfo.FeederType == LantavoFeederType.PrimaryRoll
                            && x.RollSizeInfo.FeederMediaSizeId == JobPage.UnitaryFeederMediaSizeId
                        );
                }
                // This may raise ItemPropertyChangedCallback, which writes the found feeder and
                // media size back to JobPage. For a fallback match, this turns Automatic into
                // PrimaryRoll on the page.
                SetValue(ItemProperty, itemToSet);
            }
            else
            {
                LantavoTracer.TraceWarning("Can't set the ItemProperty value, because the ItemsProperty or the JobPageProperty isn't properly set.");
            }
        }

        ///<summary>The job page changed callback.</summary>
        private static void JobPagePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LantavoMediaSizeComboEditor item = d as LantavoMediaSizeComboEditor;
            if (item != null)
            {
                LantavoJobPage oldJobPage = e.OldValue as LantavoJobPage;
                if (oldJobPage != null)
                {
                    oldJobPage.PropertyChanged -= item.JobPage_PropertyChanged;
                }
                LantavoJobPage newJobPage = e.NewValue as LantavoJobPage;
                if (newJobPage != null)
                {
                    newJobPage.PropertyChanged += item.JobPage_PropertyChanged;
                    // Resync only when a page is attached. Clearing JobPage leaves Item as it was.
                    item.UpdateItem();
                }
            }
        }

        private void JobPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;
            // Only these two properties affect which item matches. Other page changes are ignored.
            if (propertyName == "UnitaryFeederMediaSizeId" || propertyName == "UnitaryFeederType")
            {
                //Ignore changes while the device default feeder is selected because media size changes
                //are sometimes sent before job type changes and the resulting effective media size
                //may not be supported by the load variant.
                if ((JobPage != null) && (JobPage.UnitaryFeederType != LantavoFeederType.DeviceDefault))
                {
                    UpdateItem();
                }
            }
        }

        ///<summary>The item changed callback.</summary>
        private static void ItemPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Null (no match) never writes back, so the page keeps its feeder and media size when
            // nothing in the list fits.
            if (e.NewValue != null)
            {
                LantavoCheckableRollSizeInfoHelper item = e.NewValue as LantavoCheckableRollSizeInfoHelper;
                if (item != null)
                {
                    object jobPageValue = d.GetValue(JobPageProperty);
                    if (jobPageValue != null)
                    {
                        LantavoJobPage jobPage = jobPageValue as LantavoJobPage;
                        if (jobPage != null)
                        {
                            // Feeder type and media size id are set in one call so the page never
                            // holds a mismatched pair. This raises JobPage_PropertyChanged, which
                            // runs UpdateItem again; it finds the same item, so the loop stops.
                            jobPage.SetUnitaryFeederTypeAndMediaSizeId(
                                item.RollSizeInfo.FeederType, item.RollSizeInfo.FeederMediaSizeId);
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Can't set media size id, because the JobPage dependency property value isn't of type {0}.", typeof(LantavoJobPage));
                        }
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("Can't set media size id, because the new item isn't of type {0}.", typeof(LantavoCheckableRollSizeInfoHelper));
                }
            }
        }
    }
}
