using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Client.XamlTools.ViewModels;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View of the job creator pane: the open jobs, a button per command of
    /// LantavoClientJobCreatorViewModel, the pages of the active job and the job information
    /// (LantavoClientJobInformationViewModel). The pages selected in the list are the view model's
    /// selection (BindableSelectedItems) and the other way round; files dropped onto the list go
    /// to its DropCommand.
    /// </summary>
    public partial class LantavoJobCreatorControl : UserControl
    {
        private LantavoClientJobCreatorViewModel _viewModel;
        private LantavoClientJobInformationViewModel _jobInformationViewModel;
        private bool _updatingSelection;

        public LantavoJobCreatorControl()
        {
            InitializeComponent();
        }

        /// <summary>Takes the view models from the composed client; the main window calls it.</summary>
        public void Initialize()
        {
            _viewModel = LantavoClientApplication.GetViewModel<LantavoClientJobCreatorViewModel>();
            _viewModel.PropertyChanged += this.ViewModel_PropertyChanged;
            this.DataContext = _viewModel;
            this.ctlJobInformation.DataContext = _jobInformationViewModel = LantavoClientApplication.GetViewModel<LantavoClientJobInformationViewModel>();
        }

        /// <summary>Releases the view models when the main window has closed.</summary>
        public void Release()
        {
            _viewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
            LantavoClientApplication.ReleaseViewModel(_jobInformationViewModel);
            LantavoClientApplication.ReleaseViewModel(_viewModel);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The view model selects pages itself (select all/none/invert, newly added pages).
            if (e.PropertyName == LantavoClientJobCreatorViewModelBase.BindableSelectedItemsPropertyName && !_updatingSelection)
            {
                _updatingSelection = true;
                try
                {
                    this.lstPages.SelectItems(_viewModel.BindableSelectedItems.ToList());
                }
                finally
                {
                    _updatingSelection = false;
                }
            }
        }

        private void LstPages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_viewModel != null && !_updatingSelection)
            {
                _updatingSelection = true;
                try
                {
                    _viewModel.BindableSelectedItems = this.lstPages.SelectedItems.Cast<object>().ToList();
                }
                finally
                {
                    _updatingSelection = false;
                }
            }
        }

        private void LstPages_Drop(object sender, DragEventArgs e)
        {
            _viewModel?.DropCommand.Execute(e);
        }

        private void BtnSort_Click(object sender, RoutedEventArgs e)
        {
            _viewModel?.SortJobPagesCommand.Execute(Tuple.Create(LantavoSortJobPages.GetSortBy(this.lstPages), ListSortDirection.Ascending));
        }
    }
}
