using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Administration of the job templates the user sees (his private ones and the public ones):
    /// the selected template is renamed, deleted or made private or public on the server through
    /// the job items controller. The server then informs about the changed templates and the list
    /// follows.
    /// </summary>
    [LantavoFeaturePart("TemplateSetup", "PresetAdmin")]
    public class LantavoTemplateAdministrationViewModel : LantavoControlViewModel
    {
        #region Fields

        private readonly ILantavoJobTemplateSubsetProvider _jobTemplateSubsetProvider;
        private readonly ILantavoJobItemsController _jobItemsController;
        private LantavoJobTemplateSubset _selectedTemplate;
        private string _templateName;

        #endregion

        #region Constructors

        [Inject]
        public LantavoTemplateAdministrationViewModel(
            ILantavoJobTemplateSubsetProvider jobTemplateSubsetProvider,
            ILantavoJobItemsController jobItemsController)
        {
            _jobTemplateSubsetProvider = jobTemplateSubsetProvider ?? throw new ArgumentNullException(nameof(jobTemplateSubsetProvider));
            _jobItemsController = jobItemsController ?? throw new ArgumentNullException(nameof(jobItemsController));

            RenameTemplateCommand = new RelayCommand(
                () => Execute(() => _jobItemsController.RenameTemplate(SelectedTemplate.Id, TemplateName.Trim())),
                () => SelectedTemplate != null && !string.IsNullOrWhiteSpace(TemplateName) && TemplateName.Trim() != SelectedTemplate.DisplayName);
            DeleteTemplateCommand = new RelayCommand(
                () => Execute(() => _jobItemsController.DeleteTemplate(SelectedTemplate.Id)),
                () => SelectedTemplate != null);
            SetTemplatePrivacyCommand = new RelayCommand<bool>(
                isPrivate => Execute(() => _jobItemsController.SetTemplatePrivacy(SelectedTemplate.Id, isPrivate)),
                isPrivate => SelectedTemplate != null);

            // The provider refills its list after the server has informed about changed templates;
            // the privacy of the selected template may have changed with it.
            _jobTemplateSubsetProvider.JobTemplateSubsetsChanged += JobTemplateSubsetProvider_JobTemplateSubsetsChanged;
        }

        #endregion

        #region Properties

        /// <summary>The templates of the user and the public ones.</summary>
        public ObservableCollection<LantavoJobTemplateSubset> JobTemplateSubsets => _jobTemplateSubsetProvider.JobTemplateSubsets;

        public LantavoJobTemplateSubset SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                if (_selectedTemplate == value)
                    return;
                _selectedTemplate = value;
                OnPropertyChanged(nameof(SelectedTemplate));
                // The name field starts with the name of the template it renames.
                TemplateName = value?.DisplayName;
                OnPropertyChanged(nameof(IsPrivate));
                NotifyCommands();
            }
        }

        /// <summary>The new name of the selected template.</summary>
        public string TemplateName
        {
            get => _templateName;
            set
            {
                if (_templateName == value)
                    return;
                _templateName = value;
                OnPropertyChanged(nameof(TemplateName));
                RenameTemplateCommand.NotifyCanExecuteChanged();
            }
        }

        /// <summary>Whether the selected template is a private one (it belongs to a user).</summary>
        public bool IsPrivate => SelectedTemplate?.IsPrivate ?? false;

        public IRelayCommand RenameTemplateCommand { get; }

        public IRelayCommand DeleteTemplateCommand { get; }

        /// <summary>Makes the selected template private (true) or public (false).</summary>
        public IRelayCommand<bool> SetTemplatePrivacyCommand { get; }

        #endregion

        #region Methods

        public override void Cleanup()
        {
            _jobTemplateSubsetProvider.JobTemplateSubsetsChanged -= JobTemplateSubsetProvider_JobTemplateSubsetsChanged;
            base.Cleanup();
        }

        /// <summary>
        /// A server call that fails is traced; the list stays as the server last informed.
        /// </summary>
        private static void Execute(Action serverCall)
        {
            try
            {
                serverCall();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void NotifyCommands()
        {
            RenameTemplateCommand.NotifyCanExecuteChanged();
            DeleteTemplateCommand.NotifyCanExecuteChanged();
            SetTemplatePrivacyCommand.NotifyCanExecuteChanged();
        }

        private void JobTemplateSubsetProvider_JobTemplateSubsetsChanged(object sender, EventArgs e)
        {
            try
            {
                // A deleted template (or one no longer offered to the user) leaves the selection.
                if (SelectedTemplate != null && !JobTemplateSubsets.Contains(SelectedTemplate))
                    SelectedTemplate = null;
                OnPropertyChanged(nameof(IsPrivate));
                NotifyCommands();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion
    }
}
