using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.Common;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using Microsoft.Win32;
using Ninject;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
	/// <summary>
	/// This profiling wizard is used to print and calibrate the media.
	/// </summary>
	[LantavoFeaturePart(new string[] { "CreateMedia" })]
	public class LantavoProfilingWizardViewModel : LantavoControlViewModelBase
	{
		// Used both to join and to split the list of target files stored in one client-setting
		// string; changing it makes previously saved values parse differently.
		private const string SEPARATOR = ", ";

		#region Properties

		/// <summary>
		/// Is the owner of this wizard. I.e. the media setup which opened this calibration wizard.
		/// </summary>
		public LantavoMediaSetupAdministrationViewModel ParentViewModel { get; set; }

		/// <summary>
		/// Contains the print mode container of this wizard.
		/// </summary>
		public ObservableCollection<LantavoProfilingWizardPrintModeContainer> PrintModeContainers { get; } = new ObservableCollection<LantavoProfilingWizardPrintModeContainer>();

		/// <summary>
		/// The tool tip of <see cref="SingleStateDependentOperationCommand"/>.
		/// </summary>
		public string SingleStateDependentOperationToolTip
		{
			get
			{
				return this._singleStateDependentOperation;
			}
			set
			{
				if (this._singleStateDependentOperation != value)
				{
					this._singleStateDependentOperation = value;
					this.OnPropertyChanged(nameof(SingleStateDependentOperationToolTip));
				}
			}
		}
		private string _singleStateDependentOperation = string.Empty;

		/// <summary>
		/// Contains the title of this wizard.
		/// </summary>
		public string TitleLocalized
		{
			get
			{
				return this._titleLocalized;
			}
			set
			{
				if (this._titleLocalized != value)
				{
					this._titleLocalized = value;
					this.OnPropertyChanged(nameof(TitleLocalized));
				}
			}
		}
		private string _titleLocalized;

		/// <summary>
		/// Contains the name of the selected media.
		/// </summary>
		public string MediaNameLocalized
		{
			get
			{
				return this._mediaNameLocalized;
			}
			set
			{
				if (this._mediaNameLocalized != value)
				{
					this._mediaNameLocalized = value;
					this.OnPropertyChanged(nameof(MediaNameLocalized));
				}
			}
		}
		private string _mediaNameLocalized;

		/// <summary>
		/// Contains the current state of the state machine.
		/// </summary>
		public LantavoProfilingWizardState WizardState
		{
			get
			{
				return this._wizardState;
			}
			set
			{
				if (this._wizardState != value)
				{
					this._wizardState = value;
					this.OnPropertyChanged(nameof(WizardState));
				}
			}
		}
		private LantavoProfilingWizardState _wizardState;

		/// <summary>
		/// Used for the client setting value CalibrationWizardShowIntro.
		/// </summary>
		public bool IsIntroNotVisible
		{
			get
			{
				return this._isIntroNotVisible;
			}
			set
			{
				if (this._isIntroNotVisible != value)
				{
					this._isIntroNotVisible = value;
					this.OnPropertyChanged(nameof(IsIntroNotVisible));
				}
			}
		}
		private bool _isIntroNotVisible;

		/// <summary>
		/// The selected target file name.
		/// </summary>
		public string TargetFileName
		{
			get
			{
				return this._targetFileName;
			}
			private set
			{
				if (this._targetFileName != value)
				{
					this._targetFileName = value;
					this.OnPropertyChanged(nameof(TargetFileName));
				}
			}
		}
		private string _targetFileName;

		/// <summary>
		/// Can be set to <see langword="true"/> if we want to substitute the printing and transforming steps.
		/// </summary>
		public bool AreIccProfilesAlreadyAvailable
		{
			get
			{
				return this._areIccProfilesAlreadyAvailable;
			}
			set
			{
				if (this._areIccProfilesAlreadyAvailable != value)
				{
					this._areIccProfilesAlreadyAvailable = value;
					this.OnPropertyChanged(nameof(AreIccProfilesAlreadyAvailable));
				}
			}
		}
		private bool _areIccProfilesAlreadyAvailable;
		#endregion Properties

		#region RelayCommands

		/// <summary>
		/// Handles the single action click event (e.g. click on the printing button).
		/// </summary>
		public RelayCommand<object> SingleStateDependentOperationCommand
		{
			get
			{
				return (this._singleStateDependentOperationCommand != null ?
						this._singleStateDependentOperationCommand :
						this._singleStateDependentOperationCommand = new RelayCommand<object>(
							(x) =>
							{
								// Please note:
								//  When press enter, the command may be executed by other controls.
								//  In that case the type may be wrong or the x parameter may be null.
								LantavoProfilingWizardPrintModeContainer printModeContainer = x as LantavoProfilingWizardPrintModeContainer;
								// Check if a valid container was passed.
								if ((printModeContainer != null) && (printModeContainer.SingleStateDependentOperationPossible))
									SingleStateDependentOperationAction(printModeContainer);
							}
						)
					);
			}
		}
		private RelayCommand<object> _singleStateDependentOperationCommand;

		/// <summary>
		/// Handles the print single target file event (e.g. the print button which is embedded for each print mode).
		/// </summary>
		public RelayCommand<LantavoProfilingWizardPrintModeContainer> PrintSingleTargetFileOperationCommand
		{
			get
			{
				return (this._printSingleTargetFileOperationCommand != null ?
						this._printSingleTargetFileOperationCommand :
						this._printSingleTargetFileOperationCommand = new RelayCommand<LantavoProfilingWizardPrintModeContainer>(
							(printModeContainer) => { PrintSingleTargetFileOperationAction(printModeContainer); },
							(x) => { return PrintSingleTargetFileOperationPossible(); }
						)
					);
			}
		}
		private RelayCommand<LantavoProfilingWizardPrintModeContainer> _printSingleTargetFileOperationCommand;

		/// <summary>
		/// Handles the load target event (i.e. to select the image file which will be print).
		/// </summary>
		public RelayCommand LoadTargetFileOperationCommand
		{
			get
			{
				return (this._loadTargetFileOperationCommand != null ?
						this._loadTargetFileOperationCommand :
						this._loadTargetFileOperationCommand = new RelayCommand(LoadTargetFileOperationAction)
					);
			}
		}
		private RelayCommand _loadTargetFileOperationCommand;

		/// <summary>
		/// Handles the select print all target files event button.
		/// </summary>
		public RelayCommand PrintAllTargetsOperationCommand
		{
			get
			{
				return (this._printAllTargetsOperationCommand != null ?
						this._printAllTargetsOperationCommand :
						this._printAllTargetsOperationCommand = new RelayCommand(PrintAllTargetsOperationAction)
					);
			}
		}
		private RelayCommand _printAllTargetsOperationCommand;

		/// <summary>
		/// Is <see langword="true"/> if <see cref="PrintAllTargetsOperationCommand"/> can be executed; otherwise <see langword="false"/>.
		/// </summary>
		public bool PrintAllTargetsOperationCommandEnabled
		{
			get
			{
				return this._printAllTargetsOperationCommandEnabled;
			}
			private set
			{
				if (this._printAllTargetsOperationCommandEnabled != value)
				{
					this._printAllTargetsOperationCommandEnabled = value;
					this.OnPropertyChanged(nameof(PrintAllTargetsOperationCommandEnabled));
				}
			}
		}
		private bool _printAllTargetsOperationCommandEnabled;

		/// <summary>
		/// Handles the select all operation event.
		/// </summary>
		public RelayCommand SelectAllOperationCommand
		{
			get
			{
				return (this._selectAllOperationCommand != null ?
						this._selectAllOperationCommand :
						this._selectAllOperationCommand = new RelayCommand(SelectAllOperationAction)
					);
			}
		}
		private RelayCommand _selectAllOperationCommand;

		/// <summary>
		/// Is <see langword="true"/> if <see cref="SelectAllOperationCommand"/> can be executed; otherwise <see langword="false"/>.
		/// </summary>
		public bool SelectAllOperationCommandEnabled
		{
			get
			{
				return this._selectAllOperationCommandEnabled;
			}
			private set
			{
				if (this._selectAllOperationCommandEnabled != value)
				{
					this._selectAllOperationCommandEnabled = value;
					this.OnPropertyChanged(nameof(SelectAllOperationCommandEnabled));
				}
			}
		}
		private bool _selectAllOperationCommandEnabled;

		/// <summary>
		/// Handles the select none operation event.
		/// </summary>
		public RelayCommand SelectNoneOperationCommand
		{
			get
			{
				return (this._selectNoneOperationCommand != null ?
						this._selectNoneOperationCommand :
						this._selectNoneOperationCommand = new RelayCommand(SelectNoneOperationAction)
					);
			}
		}
		private RelayCommand _selectNoneOperationCommand;

		/// <summary>
		/// Is <see langword="true"/> if <see cref="SelectNoneOperationCommand"/> can be executed; otherwise <see langword="false"/>.
		/// </summary>
		public bool SelectNoneOperationCommandEnabled
		{
			get
			{
				return this._selectNoneOperationCommandEnabled;
			}
			private set
			{
				if (this._selectNoneOperationCommandEnabled != value)
				{
					this._selectNoneOperationCommandEnabled = value;
					this.OnPropertyChanged(nameof(SelectNoneOperationCommandEnabled));
				}
			}
		}
		private bool _selectNoneOperationCommandEnabled;

		/// <summary>
		/// Handles the back to previous state event.
		/// </summary>
		public RelayCommand BackOperationCommand
		{
			get
			{
				return (this._backOperationCommand != null ?
						this._backOperationCommand :
						this._backOperationCommand = new RelayCommand(this.BackOperationAction)
					);
			}
		}
		private RelayCommand _backOperationCommand;

		/// <summary>
		/// Is <see langword="true"/> if <see cref="BackOperationCommand"/> can be executed; otherwise <see langword="false"/>.
		/// </summary>
		public bool BackOperationCommandEnabled
		{
			get
			{
				return this._backOperationCommandEnabled;
			}
			private set
			{
				if (this._backOperationCommandEnabled != value)
				{
					this._backOperationCommandEnabled = value;
					this.OnPropertyChanged(nameof(BackOperationCommandEnabled));
				}
			}
		}
		private bool _backOperationCommandEnabled;

		/// <summary>
		/// Handles the proceed to next state event.
		/// </summary>
		public RelayCommand NextOperationCommand
		{
			get
			{
				return (this._nextOperationCommand != null ?
						this._nextOperationCommand :
						this._nextOperationCommand = new RelayCommand(this.NextOperationAction)
					);
			}
		}
		private RelayCommand _nextOperationCommand;

		/// <summary>
		/// Is <see langword="true"/> if <see cref="NextOperationCommand"/> can be executed; otherwise <see langword="false"/>.
		/// </summary>
		public bool NextOperationCommandEnabled
		{
			get
			{
				return this._nextOperationCommandEnabled;
			}
			private set
			{
				if (this._nextOperationCommandEnabled != value)
				{
					this._nextOperationCommandEnabled = value;
					this.OnPropertyChanged(nameof(NextOperationCommandEnabled));
				}
			}
		}
		private bool _nextOperationCommandEnabled;

		/// <summary>
		/// Handles the save current state event.
		/// </summary>
		public RelayCommand SaveOperationCommand
		{
			get
			{
				return (this._SaveOperationCommand != null ?
						this._SaveOperationCommand :
						this._SaveOperationCommand = new RelayCommand(this.SaveOperationAction)
					);
			}
		}
		private RelayCommand _SaveOperationCommand;
		#endregion RelayCommands

		private readonly List<LantavoMultiFileJobHandlerForHostPrinter> _multiFileJobHandlers = new List<LantavoMultiFileJobHandlerForHostPrinter>();
		private readonly List<string> _targetFileNames = new List<string>();
		private bool _printSingleTargetFileOperationPossible = true;
		private bool _loadSingleProfileFileOperationPossible = true;

		/// <summary>
		/// Create an instance of this class.
		/// </summary>
		/// <param name="clientSettingController">A client setting controller.</param>
		/// <param name="userAccountingController">A user accounting controller.</param>
		/// <param name="kernel">A Ninject kernel.</param>
		[Inject]
		public LantavoProfilingWizardViewModel(ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController, ILantavoUserAccountingController userAccountingController, IKernel kernel)
		{
			this._clientSettingController = clientSettingController ?? throw new ArgumentNullException(nameof(clientSettingController));
			this._userAccountingController = userAccountingController ?? throw new ArgumentNullException(nameof(userAccountingController));
			this._kernel = kernel ?? throw new ArgumentNullException(nameof(kernel));
		}
		private readonly Ninject.IKernel _kernel;
		private readonly ILantavoClientSettingController<LantavoWpfClientSettingBase> _clientSettingController;
		private readonly ILantavoUserAccountingController _userAccountingController;

		#region Handler
		/// <summary>
		/// Called after a job submit was successfully performed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">Additional argument.</param>
		private void MultiFileJobHandler_JobSubmitFinished(object sender, EventArgs e)
		{
			try
			{
				// The sender is cast; a sender of another type becomes null and
				// FreeMultiFileJobHandler then does nothing.
				FreeMultiFileJobHandler(sender as LantavoMultiFileJobHandlerForHostPrinter);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Called after a job submit was **not** successfully performed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">Additional argument.</param>
		private void MultiFileJobHandler_JobSubmitFailed(object sender, EventArgs e)
		{
			try
			{
				FreeMultiFileJobHandler(sender as LantavoMultiFileJobHandlerForHostPrinter);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Called after the instance see the job is not authenticated (e.g. because the data could not be convert to plain text).
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">Additional argument.</param>
		private void MultiFileJobHandler_JobNotAuthenticated(object sender, EventArgs e)
		{
			try
			{
				FreeMultiFileJobHandler(sender as LantavoMultiFileJobHandlerForHostPrinter);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Called after a property of this view has been changes.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">Additional argument.</param>
		private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				switch (e.PropertyName)
				{
					case nameof(IsIntroNotVisible):
						// The setting stores the inverse meaning; writing it raises
						// ClientSetting_PropertyChanged, which sets the same value back and stops
						// there because the setter ignores equal values.
						this._clientSettingController.ClientSetting.CalibrationWizardShowIntro = !this.IsIntroNotVisible;
						break;
					case nameof(TargetFileName):
						this._clientSettingController.ClientSetting.CalibrationWizardTarget = TargetFileName;
						break;
					case nameof(WizardState):
					case nameof(AreIccProfilesAlreadyAvailable):
						UpdateSingleStateDependentOperationPossible();
						break;
					default:	// Ignore all other properties.
						break;
				}
				// Must call this even if no state property has changed yet.
				//  If the start state is INTRO, the state machine must be configured too.
				UpdateStateMachine();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Updates <see cref="LantavoProfilingWizardPrintModeContainer.SingleStateDependentOperationPossible"/> for all print mode containers.
		/// </summary>
		private void UpdateSingleStateDependentOperationPossible()
		{
			foreach (var printMode in this.PrintModeContainers)
				printMode.SingleStateDependentOperationPossible = SingleStateDependentOperationPossible(printMode);
		}

		/// <summary>
		/// Called after a property of the client setting has been changes.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">Additional argument.</param>
		private void ClientSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				switch (e.PropertyName)
				{
					case nameof(LantavoWpfClientSettingBase.CalibrationWizardShowIntro):
						this.IsIntroNotVisible = !this._clientSettingController.ClientSetting.CalibrationWizardShowIntro;
						break;
					case nameof(LantavoWpfClientSettingBase.CalibrationWizardTarget):
						UpdateTarget(this._clientSettingController.ClientSetting.CalibrationWizardTarget);
						break;
					default:
						// ignore additional properties.
						break;
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Called after a property of a print mode contain has been changes.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">Additional argument.</param>
		private void PrintMode_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				UpdateStateMachine();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		#endregion Handler

		/// <summary>
		/// Called if this view model is cleaned up.
		/// </summary>
		public override void Cleanup()
		{
			UnregisterHandler();
			base.Cleanup();
		}

		/// <summary>
		/// Initialize this view model.
		/// </summary>
		public virtual void Initialize()
		{
			// Handlers are registered before the values are read, so the IsIntroNotVisible
			// assignment already goes through This_PropertyChanged and configures the state
			// machine.
			RegisterHandler();

			this.IsIntroNotVisible = !this._clientSettingController.ClientSetting.CalibrationWizardShowIntro;
			UpdateTarget(this._clientSettingController.ClientSetting.CalibrationWizardTarget);
		}

		/// <summary>
		/// Registers handler at the corresponding attributes to this view model.
		/// </summary>
		public void RegisterHandler()
		{
			this.PropertyChanged += This_PropertyChanged;
			this._clientSettingController.ClientSetting.PropertyChanged += ClientSetting_PropertyChanged;
		}

		/// <summary>
		/// Unregisters handler from the corresponding attributes to this view model.
		/// </summary>
		public void UnregisterHandler()
		{
			this.PropertyChanged -= This_PropertyChanged;
			this._clientSettingController.ClientSetting.PropertyChanged -= ClientSetting_PropertyChanged;
		}

		/// <summary>
		/// Update this view model from the parent view model.
		/// </summary>
		public void UpdateFromParentViewModel()
		{
			ResetPrintModeContainers();

			// Only a single selected media can be calibrated; with none or several, no containers
			// are imported and the title stays unchanged, but the wizard state is still set below.
			if ((this.ParentViewModel?.SelectedItems != null) && (this.ParentViewModel.SelectedItems.Count() == 1))
			{
				// Get the media info subset from selected media in parent view model.
				LantavoMediaInfoSubset mediaInfoSubset = this.ParentViewModel.SelectedItems.First().MediaInfoSubset;
				if (mediaInfoSubset != null)
				{
					// Get the localized name of the media.
					this.MediaNameLocalized = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringOrDisplayName(mediaInfoSubset.LocalizationKey, mediaInfoSubset.DisplayName);

					// Import the print mode containers.
					foreach (var printModeContainer in this.ParentViewModel.PrintModeContainers)
					{
						// The containers are shared with the parent view model, so the handler
						// must be removed again in ResetPrintModeContainers before the list is
						// cleared, or the parent's containers keep calling into this wizard.
						printModeContainer.PropertyChanged += PrintMode_PropertyChanged;
						this.PrintModeContainers.Add(printModeContainer);
					}
				}
				else
				{
					this.MediaNameLocalized = string.Empty;
					LantavoTracer.TraceError("The selected item in the media manager has not valid MediaInfoSubset.");
				}

				// Set the title.
				this.TitleLocalized = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey("_EditorString_CalibrationWizardTitle", this.MediaNameLocalized);
			}
			else
				LantavoTracer.TraceWarning("Exactly 1 media must be selected but {0} are selected!", this.ParentViewModel?.SelectedItems?.Count());

			// Initialize the state machine.
			this.WizardState = this.IsIntroNotVisible ? LantavoProfilingWizardState.TargetSelection : LantavoProfilingWizardState.Introduction;
		}

		/// <summary>
		/// Update the parent view model from this view model.
		/// </summary>
		public void UpdateToParentViewModel()
		{
			// Only containers with an assigned profile are handed back, whether or not they are
			// still checked.
			this.ParentViewModel.CreateProfileWorkItems(this.PrintModeContainers.Where(x => x.IsProcessed));
		}

		/// <summary>
		/// Reset this view model.
		/// </summary>
		public void Reset()
		{
			ResetPrintModeContainers();
		}

		#region Commands
		/// <summary>
		/// Commands which bases on the current wizard state. In state <see cref="LantavoProfilingWizardState.PrintTargets"/> it print the selected target. In state <see cref="LantavoProfilingWizardState.ProcessTargets"/> it loads the profiling file.
		/// </summary>
		/// <param name="printModeContainer">The selected print mode for printing/selecting profiling.</param>
		private void SingleStateDependentOperationAction(LantavoProfilingWizardPrintModeContainer printModeContainer)
		{
			try
			{
				if (printModeContainer != null)
				{
					switch (this.WizardState)
					{
						case LantavoProfilingWizardState.PrintTargets:
							PrintSingleTargetFileOperationAction(printModeContainer);
							break;
						case LantavoProfilingWizardState.ProcessTargets:
							LoadSingleProfileFileOperationAction(printModeContainer);
							break;
							// not possible in other states.
					}
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Check if <see cref="SingleStateDependentOperationAction"/> can be executed for given parameter.
		/// </summary>
		/// <param name="printModeContainer">The selected print mode for printing/selecting profiling.</param>
		/// <returns>Returns <see langword="true"/> if <see cref="SingleStateDependentOperationAction"/> can be executed; otherwise <see langword="false"/>.</returns>
		private bool SingleStateDependentOperationPossible(LantavoProfilingWizardPrintModeContainer printModeContainer)
		{
			bool ret;

			if (printModeContainer != null)
			{
				switch (this.WizardState)
				{
					case LantavoProfilingWizardState.PrintTargets:
						ret = PrintSingleTargetFileOperationPossible();
						break;

					case LantavoProfilingWizardState.ProcessTargets:
						ret = LoadSingleProfileFileOperationPossible(printModeContainer);
						break;

					default:
						ret = false;
						break;
				}
			}
			else
			{
				ret = false;
				LantavoTracer.TraceWarning($"{nameof(printModeContainer)} is null.");
			}

			return ret;
		}

		/// <summary>
		/// Prints the selected target file with the selected print mode.
		/// </summary>
		/// <param name="printModeContainer">The selected print mode.</param>
		private void PrintSingleTargetFileOperationAction(LantavoProfilingWizardPrintModeContainer printModeContainer)
		{
			try
			{
				// Setup the multi file job handler.
				LantavoMultiFileJobHandlerForHostPrinter multiFileJobHandler = CreateMultiFileJobHandler();
				if (multiFileJobHandler != null)
					DoPrintProfilingFile(multiFileJobHandler, printModeContainer);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Is <see langword="true"/> if <see cref="PrintSingleTargetFileOperationCommand"/> can be executed; otherwise <see langword="false"/>.
		/// </summary>
		/// <returns>Is <see langword="true"/> if <see cref="PrintSingleTargetFileOperationCommand"/> can be executed; otherwise <see langword="false"/>.</returns>
		private bool PrintSingleTargetFileOperationPossible() { return this._printSingleTargetFileOperationPossible; }

		/// <summary>
		/// Handles the load profile action for single print mode container.
		/// </summary>
		/// <param name="printModeContainer">The selected print mode container.</param>
		private void LoadSingleProfileFileOperationAction(LantavoProfilingWizardPrintModeContainer printModeContainer)
		{
			try
			{
				// Setup the file dialog.
				var fileDialog = new OpenFileDialog();

				if (!string.IsNullOrWhiteSpace(printModeContainer.ProfileFilename))
				{
					// Must check if path exists, because dialog need path to be existing.
					string path = Path.GetDirectoryName(printModeContainer.ProfileFilename);
					// The dialog needs an existing directory for InitialDirectory, and the file
					// name is preset only when that file still exists.
					if (Directory.Exists(path))
						fileDialog.InitialDirectory = path;

					string filename = Path.GetFileName(printModeContainer.ProfileFilename);
					if (File.Exists(printModeContainer.ProfileFilename))
						fileDialog.FileName = filename;
				}

				fileDialog.Title = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("OpenFileDialog_SelectProfileFile_Title");
				fileDialog.Filter = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey("OpenFileDialog_SelectProfileFile_Filter", @"(*.icc;*.icm)|*.icc;*.icm|", @"(*.*)|*.*");
				// The chosen filter is remembered only when the dialog is confirmed.
				fileDialog.FilterIndex = this._clientSettingController.ClientSetting.CalibrationWizardProfileFilterIndex;
				fileDialog.Multiselect = false;
				fileDialog.ValidateNames = true;

				if (fileDialog.ShowDialog().GetValueOrDefault())
				{
					this._clientSettingController.ClientSetting.CalibrationWizardProfileFilterIndex = fileDialog.FilterIndex;
					printModeContainer.ProfileFilename = fileDialog.FileName;
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Is <see langword="true"/> if <see cref="SingleStateDependentOperationCommand"/> can be executed; otherwise <see langword="false"/>.
		/// </summary>
		/// <param name="printModeContainer">The selected print mode container.</param>
		/// <returns>Is <see langword="true"/> if <see cref="SingleStateDependentOperationCommand"/> can be executed; otherwise <see langword="false"/>.</returns>
		private bool LoadSingleProfileFileOperationPossible(LantavoProfilingWizardPrintModeContainer printModeContainer)
		{
			bool ret = this._loadSingleProfileFileOperationPossible;

			if (ret && (printModeContainer != null))
				ret = printModeContainer.IsPrinted || this.AreIccProfilesAlreadyAvailable;      // at least one state must be performed.

			return ret;
		}

		/// <summary>
		/// Handles the select target files action.
		/// </summary>
		private void LoadTargetFileOperationAction()
		{
			try
			{
				// Setup the file dialog.
				var fileDialog = new OpenFileDialog();

				if (!string.IsNullOrWhiteSpace(TargetFileName))
				{
					// Must check is file name directory of existing file.
					string path = Path.GetDirectoryName(this._targetFileNames[0]);
					if (Directory.Exists(path))
						fileDialog.InitialDirectory = path;
				}

				fileDialog.Title = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("OpenFileDialog_SelectTargetImageFile_Title");
				fileDialog.Filter = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey("OpenFileDialog_SelectTargetImageFile_Filter", @"(*.tif)|*.tif|", @"(*.*)|*.*");
				fileDialog.FilterIndex = this._clientSettingController.ClientSetting.CalibrationWizardTargetFilterIndex;
				fileDialog.Multiselect = true;
				fileDialog.ValidateNames = true;

				if (fileDialog.ShowDialog().GetValueOrDefault())
				{
					this._clientSettingController.ClientSetting.CalibrationWizardTargetFilterIndex = fileDialog.FilterIndex;
					this._targetFileNames.Clear();

					foreach (var filename in fileDialog.FileNames) this._targetFileNames.Add(filename);
					// Setting TargetFileName raises PropertyChanged, which writes the joined
					// string to the client setting; that in turn comes back through
					// ClientSetting_PropertyChanged and re-splits it into this same list.
					TargetFileName = ConcatenateStringListToString(this._targetFileNames);
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Prints the selected target file with all checked print mode.
		/// </summary>
		private void PrintAllTargetsOperationAction()
		{
			try
			{
				// Iterate over all checked print modes.
				foreach (LantavoProfilingWizardPrintModeContainer printModeContainer in this.PrintModeContainers.Where(x => x.IsChecked))
				{
					// Setup the multi file job handler.
					LantavoMultiFileJobHandlerForHostPrinter multiFileJobHandler = CreateMultiFileJobHandler();
					if (multiFileJobHandler != null)
						DoPrintProfilingFile(multiFileJobHandler, printModeContainer);
					else
						LantavoTracer.TraceError("Could not create file job handler for calibrating {0}.", printModeContainer?.DisplayString);
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the select all print modes action.
		/// </summary>
		private void SelectAllOperationAction()
		{
			try
			{
				foreach (var printModeContainer in this.PrintModeContainers)
					printModeContainer.IsChecked = true;
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the select none print modes action.
		/// </summary>
		private void SelectNoneOperationAction()
		{
			try
			{
				foreach (var printModeContainer in this.PrintModeContainers)
					printModeContainer.IsChecked = false;
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the back to the previous state.
		/// </summary>
		private void BackOperationAction()
		{
			try
			{
				// The target state is whatever UpdateStateMachine last stored; None is stored
				// where Back or Next is disabled, so the command must not run in those states.
				this.WizardState = this._wizardStateBack;
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}
		private LantavoProfilingWizardState _wizardStateBack;

		/// <summary>
		/// Handles the proceed to the next state.
		/// </summary>
		private void NextOperationAction()
		{
			try
			{
				this.WizardState = this._wizardStateNext;
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}
		private LantavoProfilingWizardState _wizardStateNext;

		/// <summary>
		/// Handles the save and go back to the media administration action.
		/// </summary>
		private void SaveOperationAction()
		{
			try
			{
				this.ParentViewModel.UpdateUi();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}
		#endregion Commands

		#region Jobs
		/// <summary>
		/// Creates a new job for sending a file to the server.
		/// </summary>
		/// <returns>A new instance.</returns>
		private LantavoMultiFileJobHandlerForHostPrinter CreateMultiFileJobHandler()
		{
			// Resolved through Ninject so its dependencies are injected; each handler is kept in
			// _multiFileJobHandlers until one of its terminal events frees it.
			var multiFileJobHandler = this._kernel.Get<LantavoMultiFileJobHandlerForHostPrinter>();     // Call the kernel instead of default constructor.
			multiFileJobHandler.JobNotAuthenticated += MultiFileJobHandler_JobNotAuthenticated;
			multiFileJobHandler.JobSubmitFinished += MultiFileJobHandler_JobSubmitFinished;
			multiFileJobHandler.JobSubmitFailed += MultiFileJobHandler_JobSubmitFailed;
			this._multiFileJobHandlers.Add(multiFileJobHandler);

			return multiFileJobHandler;
		}

		/// <summary>
		/// Free the given file job handler if it is not <see langword="null"/>.
		/// </summary>
		/// <param name="multiFileJobHandler">The job to free.</param>
		private void FreeMultiFileJobHandler(LantavoMultiFileJobHandlerForHostPrinter multiFileJobHandler)
		{
			if (multiFileJobHandler != null)
			{
				multiFileJobHandler.JobNotAuthenticated -= MultiFileJobHandler_JobNotAuthenticated;
				multiFileJobHandler.JobSubmitFinished -= MultiFileJobHandler_JobSubmitFinished;
				multiFileJobHandler.JobSubmitFailed -= MultiFileJobHandler_JobSubmitFailed;
				// Unsubscribes all three events and drops the list reference so a finished, failed
				// or unauthenticated job is released exactly once; a second call for the same
				// handler finds nothing to remove.
				this._multiFileJobHandlers.Remove(multiFileJobHandler);
			}
		}

		/// <summary>
		/// Prints the profiling file with the selected print mode.
		/// </summary>
		/// <param name="multiFileJobHandler">The handler which print the file.</param>
		/// <param name="printModeContainers">The print mode of the file.</param>
		private void DoPrintProfilingFile(LantavoMultiFileJobHandlerForHostPrinter multiFileJobHandler, LantavoProfilingWizardPrintModeContainer printModeContainers)
		{
			try
			{
				// Fill the data to the job handler.
				multiFileJobHandler.FileNames.ClearAndAdd(this._targetFileNames);
				multiFileJobHandler.JobName = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_JobTitleCalibrationSheet");
				multiFileJobHandler.MediaId = printModeContainers.MediaId.MediaId;
				multiFileJobHandler.PrintModeTags.ClearAndAdd(printModeContainers.PrintMode.GetAllTags());
				multiFileJobHandler.JobType = LantavoJobTypes.PrintTargetImageFile;
				// A fresh key per call, so printing the same mode twice creates two separate jobs.
				multiFileJobHandler.JobKey = Guid.NewGuid();

				// Add user if available and needed:
				if (this._userAccountingController.EnforceSecuredPrint && (this._userAccountingController.Authentication != null))
					multiFileJobHandler.User = this._userAccountingController.Authentication.User;

				// ... but do not wait ...
				multiFileJobHandler.StartFileUpload(false, false);
				// Mark Print Mode container as printed.
				printModeContainers.IsPrinted = true;
			}
			catch (IOException ex)
			{
				LantavoTracer.TraceError("Could not create build sheet due to IO error: {0}", ex.Message);
			}
		}
		#endregion Jobs

		#region Methods
		/// <summary>
		/// Reset the print mode container.
		/// </summary>
		private void ResetPrintModeContainers()
		{
			foreach (var printModeContainer in this.PrintModeContainers)
				printModeContainer.PropertyChanged -= PrintMode_PropertyChanged;

			this.PrintModeContainers.Clear();
		}

		/// <summary>
		/// Update the state machine of the wizard.
		/// </summary>
		private void UpdateStateMachine()
		{
			switch (this.WizardState)
			{
				case LantavoProfilingWizardState.Introduction:
					// Back.
					this.BackOperationCommandEnabled = false;
					this._wizardStateBack = LantavoProfilingWizardState.None;
					// Next.
					this.NextOperationCommandEnabled = true;
					this._wizardStateNext = LantavoProfilingWizardState.TargetSelection;
					// Other customization.
					this._printSingleTargetFileOperationPossible = false;
					this._loadSingleProfileFileOperationPossible = false;
					// ToolTip of SingleStateDependentOperationCommand
					this.SingleStateDependentOperationToolTip = string.Empty;
					break;
				case LantavoProfilingWizardState.TargetSelection:
					// Back.
					this.BackOperationCommandEnabled = true;
					this._wizardStateBack = LantavoProfilingWizardState.Introduction;
					// Next.
					this.NextOperationCommandEnabled = CheckIfAnyTargetIsAvailableAndAllTargetsExist() || this.AreIccProfilesAlreadyAvailable;
					this._wizardStateNext = LantavoProfilingWizardState.PrintModeSelection;
					// Other customization.
					this._printSingleTargetFileOperationPossible = false;
					this._loadSingleProfileFileOperationPossible = false;
					// ToolTip of SingleStateDependentOperationCommand
					this.SingleStateDependentOperationToolTip = string.Empty;
					break;
				case LantavoProfilingWizardState.PrintModeSelection:
					// Back.
					this.BackOperationCommandEnabled = true;
					this._wizardStateBack = LantavoProfilingWizardState.TargetSelection;
					// Next.
					this.NextOperationCommandEnabled = CheckIfAnyPrintModeIsChecked();
					// With existing ICC profiles the printing step is skipped and Next jumps
					// straight to ProcessTargets; ProcessTargets then points Back at
					// PrintModeSelection for the same reason.
					this._wizardStateNext = this.AreIccProfilesAlreadyAvailable ? LantavoProfilingWizardState.ProcessTargets : LantavoProfilingWizardState.PrintTargets;
					// Other customization.
					this._printSingleTargetFileOperationPossible = false;
					// Loading profiles is allowed already in this state when profiles exist, since
					// no printed sheet is required for them.
					this._loadSingleProfileFileOperationPossible = this.AreIccProfilesAlreadyAvailable;
					this.SelectAllOperationCommandEnabled = !CheckIfAllPrintModesAreChecked();
					this.SelectNoneOperationCommandEnabled = CheckIfAnyPrintModeIsChecked();
					// ToolTip of SingleStateDependentOperationCommand
					this.SingleStateDependentOperationToolTip = string.Empty;
					break;
				case LantavoProfilingWizardState.PrintTargets:
					// Back.
					this.BackOperationCommandEnabled = true;
					this._wizardStateBack = LantavoProfilingWizardState.PrintModeSelection;
					// Next.
					this.NextOperationCommandEnabled = this.AreIccProfilesAlreadyAvailable || CheckIfAnyCheckedPrintModesArePrinted();
					this._wizardStateNext = LantavoProfilingWizardState.ProcessTargets;
					// Other customization.
					this._printSingleTargetFileOperationPossible = true;
					this._loadSingleProfileFileOperationPossible = this.AreIccProfilesAlreadyAvailable;
					this.PrintAllTargetsOperationCommandEnabled = CheckIfAnyPrintModeIsChecked();
					// ToolTip of SingleStateDependentOperationCommand
					this.SingleStateDependentOperationToolTip = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey("_EditorString_PrintTarget_ToolTip");
					break;
				case LantavoProfilingWizardState.ProcessTargets:
					// Back.
					this.BackOperationCommandEnabled = true;
					this._wizardStateBack = this.AreIccProfilesAlreadyAvailable ? LantavoProfilingWizardState.PrintModeSelection : LantavoProfilingWizardState.PrintTargets;
					// Next.
					this.NextOperationCommandEnabled = CheckIfAllCheckedPrintModesAreProcessed();
					this._wizardStateNext = LantavoProfilingWizardState.Finish;
					// Other customization.
					this._printSingleTargetFileOperationPossible = false;
					this._loadSingleProfileFileOperationPossible = true;
					// ToolTip of SingleStateDependentOperationCommand
					this.SingleStateDependentOperationToolTip = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey("_EditorString_SelectProfile_ToolTip");
					break;
				case LantavoProfilingWizardState.Finish:
					// Back.
					this.BackOperationCommandEnabled = true;
					this._wizardStateBack = LantavoProfilingWizardState.ProcessTargets;
					// Next.
					this.NextOperationCommandEnabled = false;
					this._wizardStateNext = LantavoProfilingWizardState.None;
					// Other customization.
					this._printSingleTargetFileOperationPossible = false;
					this._loadSingleProfileFileOperationPossible = false;
					// ToolTip of SingleStateDependentOperationCommand
					this.SingleStateDependentOperationToolTip = string.Empty;
					break;
			}
			// Update all states.
			UpdateSingleStateDependentOperationPossible();
		}

		/// <summary>
		/// Check if any print mode is checked in <see cref="PrintModeContainers"/>.
		/// </summary>
		/// <returns><see langword="true"/> if at least one print mode is checked; otherwise <see langword="false"/>.</returns>
		private bool CheckIfAnyPrintModeIsChecked()
		{
			return this.PrintModeContainers.Any(x => x.IsChecked);
		}

		/// <summary>
		/// Check if all print modes are checked in <see cref="PrintModeContainers"/>.
		/// </summary>
		/// <returns><see langword="true"/> if all print modes are checked; otherwise <see langword="false"/>.</returns>
		private bool CheckIfAllPrintModesAreChecked()
		{
			return this.PrintModeContainers.All(x => x.IsChecked);
		}

		/// <summary>
		/// Check if any checked print modes are printed.
		/// </summary>
		/// <returns><see langword="true"/> if at least one checked print mode is printed; otherwise <see langword="false"/>.</returns>
		private bool CheckIfAnyCheckedPrintModesArePrinted()
		{
			return this.PrintModeContainers.Where(x => x.IsChecked).Any(x => x.IsPrinted);
		}

		/// <summary>
		/// Check if all checked print modes are processed.
		/// </summary>
		/// <returns><see langword="true"/> if all checked print modes are processed; otherwise <see langword="false"/>.</returns>
		private bool CheckIfAllCheckedPrintModesAreProcessed()
		{
			return this.PrintModeContainers.Where(x => x.IsChecked).All(x => x.IsProcessed);
		}

		/// <summary>
		/// Check if the <see cref="TargetFileName"/> and all <see cref="_targetFileNames"/> are available.
		/// </summary>
		/// <returns><see langword="true"/> if <see cref="TargetFileName"/> and all <see cref="_targetFileNames"/> are available; otherwise <see langword="false"/>.</returns>
		private bool CheckIfAnyTargetIsAvailableAndAllTargetsExist()
		{
			// Requires both the joined name and the parsed list, and then every listed file must
			// exist on disk right now, so a file deleted after selection disables Next in
			// TargetSelection.
			bool ret = !string.IsNullOrWhiteSpace(this.TargetFileName) && (this._targetFileNames.Count != 0);

			if (ret)
			{
				foreach (var targetFile in this._targetFileNames)
				{
					if (string.IsNullOrWhiteSpace(targetFile))
					{
						ret = false;
						break;
					}
					else
					{
						if (!File.Exists(targetFile))
						{
							ret = false;
							break;
						}
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Update the target (i.e. image) file information (<see cref="_targetFileNames"/>).
		/// </summary>
		/// <param name="newTargets">New targets to set (i.e. images).</param>
		private void UpdateTarget(string newTargets)
		{
			// Rebuilds _targetFileNames from the setting string; this runs both on startup and
			// whenever the setting changes, so the list and TargetFileName stay in step through
			// the ", " format.
			SeparateStringToStringList(newTargets, this._targetFileNames);
			TargetFileName = ConcatenateStringListToString(this._targetFileNames);
		}

		/// <summary>
		/// Separates the given source string into a string list. All <see cref="SEPARATOR"/> are ignored.
		/// </summary>
		/// <param name="source">The source string to separate.</param>
		/// <param name="destination">The destination string list.</param>
		private static void SeparateStringToStringList(string source, List<string> destination)
		{
			destination.Clear();

			if (!string.IsNullOrWhiteSpace(source))
			{
				// Paths that themselves contain ", " are split into separate entries here, so such
				// a path cannot round-trip through the client setting; RemoveEmptyEntries drops
				// blanks from doubled separators.
				foreach (var x in source.Split(new string[] { SEPARATOR }, StringSplitOptions.RemoveEmptyEntries))
					destination.Add(x);
			}
		}

		/// <summary>
		/// Concatenates the string list to one string. The method <see cref="SEPARATOR"/> between the single elements.
		/// </summary>
		/// <param name="source">The string list.</param>
		/// <returns>Returns the concatenated string.</returns>
		private static string ConcatenateStringListToString(List<string> source)
		{
			if (source != null)
			{
				var buffer = new StringBuilder();
				foreach (var entry in source)
					buffer.Append(entry + SEPARATOR);

				// Strips the trailing separator appended after the last entry. An empty list, or
				// one holding a single empty string, falls through and yields an empty string.
				// Example: ["a.tif", "b.tif"] gives "a.tif, b.tif, " and becomes "a.tif, b.tif".
				if (buffer.Length > SEPARATOR.Length)
				{
					buffer.Remove(buffer.Length - SEPARATOR.Length, SEPARATOR.Length);
					return buffer.ToString();
				}
			}

			return string.Empty;
		}
		#endregion Methods
	}
}
