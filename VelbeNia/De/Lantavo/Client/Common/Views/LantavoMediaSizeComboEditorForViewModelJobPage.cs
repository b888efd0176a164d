using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Shows a MediaSize combo editor for the job area of a <see cref="LantavoUnitaryJobPage"/> instance.
    /// </summary>
    public class LantavoMediaSizeComboEditorForViewModelJobPage : ValueEditor
    {
        private const string _keyForControlTemplate = "MediaSizeComboEditorForViewModelJobPageTemplate";

        #region JobPageProperty

        /// <summary>
        /// Defines the <see cref="UnitaryJobPage"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UnitaryJobPageProperty = VelbeNia.RegisterDependencyProperty((LantavoMediaSizeComboEditorForViewModelJobPage x) => x.UnitaryJobPage, null,
                                                                                                                   true,
                                                                                                                   JobPagePropertyChangedCallback);

        /// <summary>
        /// Gets or sets the <see cref="LantavoUnitaryJobPage"/> instance for the job area to operate with.
        /// </summary>
        public LantavoUnitaryJobPage UnitaryJobPage
        {
            get => (LantavoUnitaryJobPage) GetValue(UnitaryJobPageProperty);

            set => SetValue(UnitaryJobPageProperty, value);
        }

        #endregion

        #region ItemProperty

        /// <summary>
        /// Defines the <see cref="Item"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemProperty = VelbeNia.RegisterDependencyProperty((LantavoMediaSizeComboEditorForViewModelJobPage x) => x.Item, null,
                                                                                                          true,
                                                                                                          ItemPropertyChangedCallback);

        /// <summary>
        /// Gets or sets the current item.
        /// </summary>
        /// <value> The item. </value>
        public object Item
        {
            get => GetValue(ItemProperty);

            set => SetValue(ItemProperty, value);
        }

        #endregion

        #region ItemsProperty

        /// <summary>
        /// Defines the <see cref="Items"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = VelbeNia.RegisterDependencyProperty((LantavoMediaSizeComboEditorForViewModelJobPage x) => x.Items, null,
                                                                                                          false,
                                                                                                          ItemsPropertyChangedCallback);

        /// <summary>
        /// Gets or sets the collection of <see cref="ILantavoMediaSizeInfoCheckable{TLantavoMediaSizeInfo}"/> items.
        /// </summary>
        public IEnumerable Items
        {
            get => (IEnumerable) GetValue(ItemsProperty);

            set => SetValue(ItemsProperty, value);
        }

        #endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoMediaSizeComboEditorForViewModelJobPage"/> class.
		/// </summary>
		public LantavoMediaSizeComboEditorForViewModelJobPage()
        {
            ValueType = typeof(LantavoCheckableRollSizeInfoHelper);

            // If the template resource is missing, the failure is only traced and the control is
            // left without this template.
            if (Application.Current.TryFindResource(_keyForControlTemplate) is ControlTemplate controlTemplate)
            {
                Template = controlTemplate;
            }
            else
            {
                LantavoTracer.TraceError("No ControlTemplate with key '{0}'.", _keyForControlTemplate);
            }

            EditModeEnded += Own_EditModeEnded;
            IsKeyboardFocusWithinChanged += Own_IsKeyboardFocusWithinChanged;
        }

        /// <inheritdoc />
        public override bool CanEditType(Type type)
        {
            // Only LantavoUnitaryJobPage values can be edited or rendered.
            return type == typeof(LantavoUnitaryJobPage);
        }

        /// <inheritdoc />
        public override bool CanRenderType(Type type)
        {
            return CanEditType(type);
        }

        private void Own_EditModeEnded(object sender, EditModeEndedEventArgs eventArgs)
        {
            if (eventArgs == null)
                return;

            // Select record, but don't care about HorizontalScroll, so don't use 'DataRecord.Activate()'.
            if (eventArgs.OriginalSource != this)
            {
                // Edit-mode ends that bubble up from inner elements are marked handled. Only this
                // editor's own end selects the record.
                eventArgs.Handled = true;
            }
            else if (DataContext is DataRecord record)
            {
                record.IsSelected = true;
            }
        }

        private void Own_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On strange focus changes, the EditModeObserver restores the edit mode, so we need to explicitly deactivate this
            // here. This happens for example when the application looses focus and for another strange reason that I don't
            // understand, but which happens even with ComboBoxes within the application (without the use of
            // EditModeObserver).
            if (!IsKeyboardFocusWithin)
            {
                IsInEditMode = false;
            }
        }

        private static void ItemsPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoMediaSizeComboEditorForViewModelJobPage instance)
            {
                // UpdateItem should be called, because the Items may be set after the JobPage, if they have been specified as
                // XAML property settings (as UI values required to be down in the visual tree, wheareas JobPages are
                // required to be up in the visual tree).
                instance.UpdateItem();
            }
        }

        private void UpdateItem()
        {
            // Items and the job page can be set in either order, so both callbacks call this
            // method, and it does nothing until both are present.
            if (Items is IEnumerable<LantavoCheckableRollSizeInfoHelper> mediaSizeInfos && UnitaryJobPage != null)
            {
                var newItem = mediaSizeInfos.FirstOrDefault(x => x.RollSizeInfo.FeederType == UnitaryJobPage.UnitaryFeederType
                                                              && x.RollSizeInfo.FeederMediaSizeId == UnitaryJobPage.UnitaryFeederMediaSizeId);

				// For a MediaFeeder job with no direct match, an EdgeMarker entry with the same
				// media size id is accepted.
				if (newItem is null && UnitaryJobPage.UnitaryFeederType == LantavoFeederType.MediaFeeder)
				{
					newItem = mediaSizeInfos.FirstOrDefault(x => x.RollSizeInfo.FeederType == LantavoFeederType.EdgeMarker
                                                              && x.RollSizeInfo.FeederMediaSizeId == UnitaryJobPage.UnitaryFeederMediaSizeId);
				}

                // Suppress the TPC because of the LantavoCheckable<> type argument, which can't be made covariant, because those
                // must be values, though using covariance is required in order to set ItemProperty to a non null value (which
                // is an instance of derived LantavoCheckable<> type).
                SetValue(ItemProperty, newItem);
            }
            else
            {
                LantavoTracer.TraceWarning("Can't set the {0} value, because the {1} or the {2} isn't properly set.", nameof(ItemProperty), nameof(ItemsProperty), "JobPageProperty");
            }
        }

        private static void JobPagePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoMediaSizeComboEditorForViewModelJobPage mediaSizeComboEditor)
            {
                // The editor unsubscribes from the old page so that changes on that page no longer
                // update this editor.
                if (e.OldValue is LantavoUnitaryJobPage oldValue)
                {
                    oldValue.PropertyChanged -= mediaSizeComboEditor.ViewModelJobPage_PropertyChanged;
                }

                if (e.NewValue is LantavoUnitaryJobPage newValue)
                {
                    newValue.PropertyChanged += mediaSizeComboEditor.ViewModelJobPage_PropertyChanged;

                    // UpdateItem should be called because the Items may be set before the JobPage.
                    mediaSizeComboEditor.UpdateItem();
                }
            }
        }

        private void ViewModelJobPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(LantavoUnitaryJobPage.UnitaryFeederMediaSizeId):
                case nameof(LantavoUnitaryJobPage.UnitaryFeederType):
                    {
                        // Changes on a SheetFeeder page never reselect the item.
                        if (UnitaryJobPage != null && UnitaryJobPage.UnitaryFeederType != LantavoFeederType.SheetFeeder)
                        {
                            UpdateItem();
                        }
                        break;
                    }
            }
        }

        private static void ItemPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null item leaves the job page unchanged.
            if (e.NewValue != null)
            {
                switch (e.NewValue)
                {
					case LantavoCheckableRollSizeInfoHelper newItem:
                        {
                            var value = d.GetValue(UnitaryJobPageProperty);
                            if (value != null)
                            {
                                if (value is LantavoUnitaryJobPage unitaryJobPage)
                                {
                                    // Each of these assignments can re-enter UpdateItem through
                                    // PropertyChanged. An intermediate null Item is ignored by
                                    // this callback, and setting the same item again changes
                                    // nothing.
                                    unitaryJobPage.UnitaryFeederMediaSizeId = newItem.RollSizeInfo.FeederMediaSizeId;
									unitaryJobPage.UnitaryFeederType = newItem.RollSizeInfo.FeederType;

                                    // Propagate the value to all subordinate jobpage configs. This code is necessary, because it
                                    // would be possible to make a first job page config change to a non root job page.
                                    unitaryJobPage.PropagateUnitaryFeeder();
                                }
                                else
                                {
                                    LantavoTracer.TraceWarning("Can't set media size id, because the {0} dependency property value isn't of type {1}.", nameof(UnitaryJobPage), typeof(LantavoUnitaryJobPage));
                                }
                            }
                            break;
                        }
                    default:
                        {
                            LantavoTracer.TraceWarning("Can't set media size id, because the new item isn't of type {0}.", typeof(LantavoCheckableRollSizeInfoHelper));
                            break;
                        }
                }
            }
        }
    }
}
