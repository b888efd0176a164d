/*
 * Keeps three "unitary" values (a copy count, an ignore-wastage flag and an inked-area flag) in
 * step with the items selected in SelectedItemsHolder2, and writes user edits back to those items.
 * When the selection changes, each value is computed from the selected panels, areas or pages and
 * assigned on the dispatcher while a matching _updating flag is raised, so the edit paths skip the
 * value that was just computed. Edits come from the UnitaryCopies setter, observed through this
 * object's own PropertyChanged, and from the two relay commands. Each edit is propagated on a
 * background task, after which an update message is sent for the job. Received messages of the
 * RipDataPdf or UpdateJobFull category recompute whether ignore wastage may be edited, and Cleanup
 * removes every subscription made in the constructor.
 */
namespace De.Lantavo.Client.XamlTools.ViewModels
{
    #region NamespaceUsings

    using CommunityToolkit.Mvvm.Input;
    using CommunityToolkit.Mvvm.Messaging;
    using De.Lantavo.Client.Common;
    using De.Lantavo.Client.XamlTools.ViewModelHelpers;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;

    #endregion NamespaceUsings

    /// <summary>
    /// ViewModel containing selected style items.
    /// </summary>
    public class LantavoRibbonGroupSizeOptionsBase : LantavoJobSelectedItemsHolderViewModelBase
    {
        #region Fields

        /// <summary>
        /// These strings must equal the property names, because they are both raised through
        /// OnPropertyChanged and compared against e.PropertyName in the handlers.
        /// </summary>
        public static readonly string UnitaryCopyCountPropertyName = "UnitaryCopies";
        public static readonly string UnitaryIgnoreWastagePropertyName = "UnitaryIgnoreWastage";
        public static readonly string UnitaryIgnoreWastageIsEnabledPropertyName = "UnitaryIgnoreWastageIsEnabled";
        public static readonly string UnitaryIsInkedAreaPropertyName = "UnitaryIsInkedArea";

        /// <summary>
        /// Flag for SetIsInkedAreaCommand enabled.
        /// </summary>
        private bool _setIsInkedAreaCommandEnabled = true;

        /// <summary>
        /// Flag for SetIgnoreWastageCommand enabled.
        /// </summary>
        private bool _setIgnoreWastageCommandEnabled = true;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoRibbonGroupSizeOptionsBase"/> class.
        /// </summary>
        /// <param name="providers">The providers.</param>
        protected LantavoRibbonGroupSizeOptionsBase(ILantavoProviders providers) : base(providers)
        {
            // Cleanup removes exactly these three subscriptions, so any subscription added here
            // needs a matching removal there.
            SelectedItemsHolder2.PropertyChanged += SelectedItemsHolder2_PropertyChanged;
            PropertyChanged += LantavoRibbonGroupSizeOptionsBase_PropertyChanged;
            WeakReferenceMessenger.Default.Register<LantavoUpdateViewModelJobMessageObject>(
                this, (r, m) => this.HandleMessageObject(m));
        }

        /// <summary>
        /// Reacts only to UnitaryCopies changes that did not come from selection syncing. The catch
        /// only covers scheduling the task, because the work inside it runs later on a pool thread.
        /// </summary>
        private void LantavoRibbonGroupSizeOptionsBase_PropertyChanged(
                object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == UnitaryCopyCountPropertyName && !_updatingUnitaryCopies)
                {
                    _ = Task.Run(() =>
                    {
                        // Copies go to the selected areas or the selected panels depending on
                        // SelectionCategory. For any other category nothing is propagated, but the
                        // message below is still sent.
                        if (SelectedItemsHolder2.SelectionCategory == LantavoSelectionCategory.Area)
                        {
                            // ToList takes a snapshot of the selection. UnitaryCopies is read when
                            // the task runs, so it may differ from the value that triggered the
                            // change.
                            LantavoJobItemHelperStatic.PropagateCopies(SelectedItemsHolder2.SelectedJobAreas.ToList(), UnitaryCopies);
                        }
                        else if (SelectedItemsHolder2.SelectionCategory == LantavoSelectionCategory.Panel)
                        {
                            LantavoJobItemHelperStatic.PropagateCopies(SelectedItemsHolder2.SelectedJobPanels.ToList(), UnitaryCopies);
                        }
                        // This instance also receives its own message, but HandleMessageObject
                        // ignores the UnitarySizeOptions category, so no loop results.
                        WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(
                            SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitarySizeOptions));
                    });
                }
            }
            catch (System.Exception exn)
            {
                LantavoTracer.TraceException(exn);
            }
        }

        #endregion Constructors

        #region Events/Delegates

        /// <summary>
        /// EventHandler for propertyChanged event of the SelectedItemsHolder.
        /// Updates computed properties and notifies.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void SelectedItemsHolder2_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only a change of the selected items set triggers recomputation; other holder
                // property changes are ignored.
                if (e.PropertyName == LantavoObservableSelectedItems.SelectedItemsPropertyName)
                {
                    // All three lists are snapshotted up front, so the computations below work on
                    // one consistent selection even if it changes meanwhile.
                    List<LantavoJobPanel> jobPanels = SelectedItemsHolder2.SelectedJobPanels.ToList();
                    List<LantavoJobArea> jobAreas = SelectedItemsHolder2.SelectedJobAreas.ToList();
                    List<LantavoJobPage> jobPages = SelectedItemsHolder2.SelectedJobPages.ToList();

                    // The copy count is derived from panels only, even when the selection category
                    // is Area, while ignore wastage comes from areas and inked area from pages.
                    int unitaryCopyCount = LantavoJobItemHelperStatic.CalculateUnitaryCopyCount(jobPanels);
                    // The guard is raised around the assignment on the dispatcher thread. The
                    // setter raises PropertyChanged synchronously, so the handler above sees
                    // _updatingUnitaryCopies as true and does not push the computed count back. If
                    // the count is unchanged, the setter raises nothing at all.
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    {
                        _updatingUnitaryCopies = true;
                        UnitaryCopies = unitaryCopyCount;
                        _updatingUnitaryCopies = false;
                    });

                    // Same pattern: while _updatingUnitaryIgnoreWastage is raised,
                    // SetIgnoreWastageCommand ignores its input, so a binding that fires the
                    // command during this assignment does not write back.
                    bool? unitaryIgnoreWastage = LantavoJobItemHelperStatic.CalculateUnitaryIgnoreWastage(jobAreas);
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    {
                        _updatingUnitaryIgnoreWastage = true;
                        UnitaryIgnoreWastage = unitaryIgnoreWastage;
                        _updatingUnitaryIgnoreWastage = false;
                    });

                    // Same pattern for pages, guarded by _updatingUnitaryIsInkedArea, which
                    // SetIsInkedAreaCommand checks.
                    bool? unitaryIsInkedArea = LantavoJobItemHelperStatic.CalculateUnitaryIsInkedArea(jobPages);
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    {
                        _updatingUnitaryIsInkedArea = true;
                        UnitaryIsInkedArea = unitaryIsInkedArea;
                        _updatingUnitaryIsInkedArea = false;
                    });

                    // Runs on the thread that raised the selection change; the result is
                    // marshalled to the dispatcher inside the method.
                    UpdateIsFoldingAllowed();
                }
            }
            catch (Exception exn)
            {
                LantavoTracer.TraceException(exn);
            }
        }

        /// <summary>
        /// Messages are not filtered by JobId. Only RipDataPdf and UpdateJobFull lead to work, so
        /// the Unitary* messages sent by this class are ignored.
        /// </summary>
        private void HandleMessageObject(LantavoUpdateViewModelJobMessageObject obj)
        {
            try
            {
                LantavoJobChangeCategory changeCategory = obj.UpdateCategory;
                if (changeCategory == LantavoJobChangeCategory.RipDataPdf
                        || changeCategory == LantavoJobChangeCategory.UpdateJobFull)
                {
                    // Runs on a pool thread because UpdateIsFoldingAllowed reads selection and job
                    // data before dispatching its result.
                    _ = Task.Run(UpdateIsFoldingAllowed);
                }
            }
            catch (Exception exn)
            {
                LantavoTracer.TraceException(exn);
            }
        }

        #endregion Events/Delegates

        #region Properties

        /// <summary>
        /// CommandObject to Set selected LantavoJobPages inked area value.
        /// </summary>
        public RelayCommand<object> SetIsInkedAreaCommand
        {
            get
            {
                // The command is created on first access and cached, so bindings always get the
                // same instance. No CanExecute is supplied, so it can always execute.
                return _setIsInkedAreaCommand ?? (_setIsInkedAreaCommand = new RelayCommand<object>((value) =>
                {
                    try
                    {
                        // A parameter that is not a bool, including null, is ignored, as is any
                        // call made while the selection sync is assigning UnitaryIsInkedArea.
                        if (!_updatingUnitaryIsInkedArea
                            && value is bool)
                        {
                            bool valueAsBool = (bool)value;
                            // Pages are updated in the background, while the displayed value below
                            // is set at once on the calling thread. The UI therefore shows the new
                            // value before propagation finishes.
                            _ = Task.Run(() =>
                            {
                                LantavoJobItemHelperStatic.PropagateIsInkedArea(SelectedItemsHolder2.SelectedJobPages.ToList(), valueAsBool);
                                WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(
                                    SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitaryPageValues));
                            });
                            // Setting this raises PropertyChanged, but the own-property handler
                            // only acts on UnitaryCopies, so nothing further is propagated.
                            UnitaryIsInkedArea = valueAsBool;
                        }
                    }
                    catch (System.Exception exn)
                    {
                        LantavoTracer.TraceException(exn);
                    }
                }));
            }
        }

        /// <summary>
        /// Property Flag for Set Selected LantavoJobPages inked area Command enabled.
        /// </summary>
        public bool SetIsInkedAreaCommandEnabled
        {
            get
            {
                return _setIsInkedAreaCommandEnabled;
            }
            private set
            {
                // Notification is raised only on an actual change, so repeated assignments of the
                // same value stay silent.
                if (_setIsInkedAreaCommandEnabled != value)
                {
                    _setIsInkedAreaCommandEnabled = value;
                    OnPropertyChanged("SetIsInkedAreaCommandEnabled");
                }
            }
        }

        /// <summary>
        /// CommandObject to Set selected LantavoJobAreas ignore wastage value.
        /// </summary>
        public RelayCommand<object> SetIgnoreWastageCommand
        {
            get
            {
                // Mirrors SetIsInkedAreaCommand, but targets the selected areas and sends the
                // UnitaryAreaValues category.
                return _setIgnoreWastageCommand ?? (_setIgnoreWastageCommand = new RelayCommand<object>((value) =>
                {
                    try
                    {
                        // A non-bool parameter, or a call during the selection sync, does nothing.
                        if (!_updatingUnitaryIgnoreWastage
                            && value is bool)
                        {
                            bool valueAsBool = (bool)value;

                            _ = Task.Run(() =>
                            {
                                LantavoJobItemHelperStatic.PropagateIgnoreWastage(SelectedItemsHolder2.SelectedJobAreas.ToList(), valueAsBool);
                                WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(
                                    SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitaryAreaValues));
                            });
                            // The displayed state is updated immediately, before the background
                            // propagation completes.
                            UnitaryIgnoreWastage = valueAsBool;
                        }
                    }
                    catch (System.Exception exn)
                    {
                        LantavoTracer.TraceException(exn);
                    }
                }));
            }
        }

        /// <summary>
        /// Flag for Set Selected LantavoJobAreas ignore wastage Command enabled.
        /// </summary>
        public bool SetIgnoreWastageCommandEnabled
        {
            get
            {
                return _setIgnoreWastageCommandEnabled;
            }
            private set
            {
                if (_setIgnoreWastageCommandEnabled != value)
                {
                    _setIgnoreWastageCommandEnabled = value;
                    OnPropertyChanged("SetIgnoreWastageCommandEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets the nominal copy count.
        /// </summary>
        /// <value>The unitary ripCopy count.</value>
        public int UnitaryCopies
        {
            get
            {
                return _unitaryCopies;
            }
            set
            {
                // A real change raises PropertyChanged, which makes the own-property handler
                // propagate the count unless _updatingUnitaryCopies is set. Re-entering the
                // current count propagates nothing.
                if (_unitaryCopies != value)
                {
                    _unitaryCopies = value;
                    OnPropertyChanged(UnitaryCopyCountPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the areas are set to ignore wastage.
        /// </summary>
        public bool? UnitaryIgnoreWastage
        {
            get
            {
                return _unitaryIgnoreWastage;
            }

            // The setter is private, so this value changes only through selection sync or
            // SetIgnoreWastageCommand. Whatever CalculateUnitaryIgnoreWastage returns, including
            // null, is stored as is.
            private set
            {
                if (_unitaryIgnoreWastage != value)
                {
                    _unitaryIgnoreWastage = value;
                    OnPropertyChanged(UnitaryIgnoreWastagePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets bool flag corresponding to whether the UnitaryIgnoreWastage property is enabled.
        /// </summary>
        public bool UnitaryIgnoreWastageIsEnabled
        {
            get
            {
                return _unitaryIgnoreWastageIsEnabled;
            }

            // Written only by UpdateIsFoldingAllowed, through the dispatcher.
            private set
            {
                if (_unitaryIgnoreWastageIsEnabled != value)
                {
                    _unitaryIgnoreWastageIsEnabled = value;
                    OnPropertyChanged(UnitaryIgnoreWastageIsEnabledPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the areas are set to drop ink.
        /// </summary>
        public bool? UnitaryIsInkedArea
        {
            get
            {
                return _unitaryIsInkedArea;
            }
            // Written only by selection sync or SetIsInkedAreaCommand.
            private set
            {
                if (_unitaryIsInkedArea != value)
                {
                    _unitaryIsInkedArea = value;
                    OnPropertyChanged(UnitaryIsInkedAreaPropertyName);
                }
            }
        }

        /// <summary>
        /// Detaches in the reverse pattern of the constructor before base cleanup, so no further
        /// selection changes or messages reach this instance.
        /// </summary>
        public override void Cleanup()
        {
            SelectedItemsHolder2.PropertyChanged -= SelectedItemsHolder2_PropertyChanged;
            PropertyChanged -= LantavoRibbonGroupSizeOptionsBase_PropertyChanged;
            WeakReferenceMessenger.Default.Unregister<LantavoUpdateViewModelJobMessageObject>(this);
            base.Cleanup();
        }

        /// <summary>
        /// Starts from the holder's IsEditable value. If the selection is editable and the current
        /// job item has a PrintSetting, the result is narrowed to true only when the selected
        /// areas' unitary horizontal panel mode is Nesting and the print setting's NestingMode is
        /// Rip. For example, editable with Nesting and Rip gives true, editable with no
        /// PrintSetting keeps true, and not editable gives false whatever the modes.
        /// </summary>
        private void UpdateIsFoldingAllowed()
        {
            bool unitaryIgnoreWastageIsEnabled = SelectedItemsHolder2.IsEditable;
            LantavoJobItem selectedJobItem = GetCurrentJobItemFromSelection();
            if (unitaryIgnoreWastageIsEnabled && selectedJobItem?.PrintSetting is not null)
            {
                var unitaryPanelSetting = LantavoJobItemHelperStatic.CalculateUnitaryPanelSetting(this.SelectedItemsHolder2?.SelectedJobAreas);
                unitaryIgnoreWastageIsEnabled = unitaryPanelSetting.HorizontalPanelMode == LantavoPanelMode.Nesting && selectedJobItem.PrintSetting.NestingMode == LantavoNestMode.Rip;
            }

            // Callers run on either the dispatcher or a pool thread, so the bound property is
            // always assigned on the dispatcher.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                this.UnitaryIgnoreWastageIsEnabled = unitaryIgnoreWastageIsEnabled;
            });
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Flag for UpdatingUnitaryCopies.
        /// </summary>
        private bool _updatingUnitaryCopies;

        /// <summary>
        /// Flag for UpdatingUnitaryIgnoreWastage.
        /// </summary>
        private bool _updatingUnitaryIgnoreWastage;

        /// <summary>
        /// Flag for UpdatingUnitaryIsInkedArea.
        /// </summary>
        private bool _updatingUnitaryIsInkedArea;

        /// <summary>
        /// Relay command to Set selected LantavoJobPages inked area value.
        /// </summary>
        private RelayCommand<object> _setIsInkedAreaCommand;

        /// <summary>
        /// Relay command to Set selected LantavoJobAreas ignore wastage value.
        /// </summary>
        private RelayCommand<object> _setIgnoreWastageCommand;

        /// <summary>
        /// Backing field for UnitaryCopies.
        /// </summary>
        private int _unitaryCopies = 0;

        /// <summary>
        /// Backing field for UnitaryIgnoreWastage.
        /// </summary>
        private bool? _unitaryIgnoreWastage = null;

        /// <summary>
        /// Backing field for UnitaryIgnoreWastageIsEnabled.
        /// </summary>
        private bool _unitaryIgnoreWastageIsEnabled = false;

        /// <summary>
        /// Backing field for UnitaryIsInkedArea.
        /// </summary>
        private bool? _unitaryIsInkedArea = null;

        #endregion Fields
    }
}
