/*
 * Runs a file picker dialog whose state and commands live in a view model passed to the
 * constructor. The window reads and writes the folder grid's sort field and direction through that
 * view model: they are applied when the window is built and stored again on closing or on
 * CloseDialog. Tree and grid events are routed to view-model commands. The provider class creates
 * the window through the Ninject kernel and makes the application's main window its owner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using Ninject;
using Ninject.Syntax;

namespace De.Lantavo.Client.XamlTools.Views
{
	public partial class LantavoExtendedFilePickerWindow : LantavoFilePickerWindowBase
	{
		#region private fields

		private readonly LantavoExtendedFilePickerViewModel _filePickerViewModel;

		#endregion

		#region constructor

		public LantavoExtendedFilePickerWindow(LantavoExtendedFilePickerViewModel filePickerViewModel)
		{
			// The view model comes from the kernel (LantavoFilePickerWindowProvider); it is the
			// DataContext before the bindings of InitializeComponent are made.
			DataContext = filePickerViewModel;
			InitializeComponent();

			// Every later handler relies on the view model being non-null.
			_filePickerViewModel = DataContext as LantavoExtendedFilePickerViewModel;
			if (_filePickerViewModel == null)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("The DataContext isn't of the type {0} but is {1}.", nameof(LantavoExtendedFilePickerViewModel), DataContext?.GetType().Name ?? "null"));

			// Both handlers are removed again in the Closed handler.
			Closing += LantavoExtendedFilePickerWindow_Closing;
			Closed += LantavoExtendedFilePickerWindow_Closed;

			// This must follow InitializeComponent, since it needs the grid's field layouts from
			// the XAML.
			LoadSortDescription();
		}

		#endregion

		#region event handling

		private void LantavoExtendedFilePickerWindow_Closed(object sender, EventArgs e)
		{
			// Runs the view model's close command first, then detaches handlers and clears the
			// DataContext.
			_filePickerViewModel.WindowClosedCommand.Execute(null);

			Closing -= LantavoExtendedFilePickerWindow_Closing;
			Closed -= LantavoExtendedFilePickerWindow_Closed;

			DataContext = null;
		}

		private void LantavoExtendedFilePickerWindow_Closing(object sender, CancelEventArgs e)
		{
			SaveSortDescription();
		}

		private void trevFolderTree_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The item under the pointer is selected before other right-click handling; the event
			// is marked handled only when a tree item was hit.
			var treeViewItem = (e.OriginalSource as DependencyObject).VisualUpwardSearch<TreeViewItem>();
			if (treeViewItem != null)
			{
				treeViewItem.IsSelected = true;
				e.Handled = true;
			}
		}

		private void XamDataGrid_InitializeRecord(object sender, InitializeRecordEventArgs e)
		{
			// Moves each newly initialized record to its place in the current sort.
			e.Record.RefreshSortPosition();
		}

		private void btnSelectAllFiles_Click(object sender, RoutedEventArgs e)
		{
			// Gathers the data items of the records currently viewable in the folder grid,
			// skipping anything that is not a DataRecord with an item.
			var selectedFilesIdentifier = new List<Object>();

			var viewableRecords = xdgFolderContent.ViewableRecords;
			if (viewableRecords != null && viewableRecords.Count > 0)
				foreach (var record in viewableRecords)
				{
					var dataRecord = record as DataRecord;
					if (dataRecord?.DataItem != null)
						selectedFilesIdentifier.Add(dataRecord.DataItem);
				}

			if (selectedFilesIdentifier.Count > 0)
				btnSelectAllFilesCommandDummy.Command.Execute(selectedFilesIdentifier);
		}

		#endregion

		#region private methods

		private void LoadSortDescription()
		{
			if (!String.IsNullOrWhiteSpace(_filePickerViewModel.FieldName) &&
				xdgFolderContent.FieldLayouts.Count > 0)
			{
				var fieldSortDescription = new FieldSortDescription(_filePickerViewModel.FieldName, // fieldName
																	_filePickerViewModel.FieldSortDirection, // direction
																	false); // isGroupBy

				// The saved sort replaces any sort the first layout already has; it is skipped
				// when no field name is stored or no layout exists.
				xdgFolderContent.FieldLayouts[0].SortedFields.Clear();
				xdgFolderContent.FieldLayouts[0].SortedFields.Add(fieldSortDescription);
			}
		}

		private bool SaveSortDescription()
		{
			try
			{
				// The indexers throw ArgumentOutOfRangeException on empty collections, which the
				// catch turns into a traced warning and a false result.
				var sortDescription = xdgFolderContent?.FieldLayouts?[0]?.SortedFields?[0];
				if (sortDescription != null)
				{
					_filePickerViewModel.FieldSortDirection = sortDescription.Direction;
					_filePickerViewModel.FieldName = sortDescription.FieldName;
				}
			}
			catch (ArgumentOutOfRangeException)
			{
				LantavoTracer.TraceWarning("Can't save sort order.");
				return false;
			}
			return true;
		}

		#endregion

		#region public methods

		public override IReadOnlyList<ILantavoFileInfoBasic> ReceiveFileIdentifiers()
		{
			return _filePickerViewModel.ReceiveFileIdentifiers();
		}

		public override void ResetSelection()
		{
			_filePickerViewModel.ResetSelection();
		}

		public override void CloseDialog()
		{
			// The sort is stored here as well as in the Closing handler.
			SaveSortDescription();
			base.CloseDialog();
		}

		#endregion

		#region LantavoExtendedFilePickerWindow event handling for tree

		private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
		{
			TreeViewItem tvi = sender as TreeViewItem;

			if (tvi != null)
			{
				// The event is handled even if no scroll viewer is found, which suppresses the
				// default bring-into-view scrolling.
				e.Handled = true;

				TreeView tv = GetParentTree(tvi) as TreeView;
				if (tv != null)
				{
					// Relies on the tree's template naming its scroll viewer "_tv_scrollviewer_".
					ScrollViewer scrollViewer = tv.Template.FindName("_tv_scrollviewer_", tv) as ScrollViewer;

					if (scrollViewer != null)
					{
						var p = tvi.TransformToAncestor(tv).Transform(new Point(0, 0));

						// p.Y is the item's top relative to the tree; nothing scrolls while that
						// lies between 0 and the viewer's height.
						if (p.Y <= scrollViewer.ActualHeight && p.Y >= 0)
						{
							return;// The tvi is already inside the scrollviewer
						}

						else // we need to scroll to the tvi
						{
							// Scrolling by p.Y puts the item's top at the top of the view, e.g.
							// offset 100 with p.Y 250 becomes offset 350.
							scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + p.Y);
						}
					}
				}
			}
		}

		private DependencyObject GetParentTree(DependencyObject item)
		{
			// Walks the visual tree upward, one parent per call, until a TreeView is reached.
			DependencyObject parent = VisualTreeHelper.GetParent(item);

			if (parent is TreeView)
			{ return parent; }
			else { return GetParentTree(parent); }
		}

		private void trevFolderTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Passes the whole event args, with old and new items, to the view model.
			_filePickerViewModel.UpdateSelectedItemCommand.Execute(e);
		}

		#endregion
	}




	public class LantavoFilePickerWindowProvider : ILantavoFilePickerWindowProvider
	{
		private readonly IResolutionRoot _resolutionRoot;

		[Inject]
		public LantavoFilePickerWindowProvider(IResolutionRoot resolutionRoot)
		{
			// The resolution root is kept so that each window gets a view model resolved at
			// creation time.
			_resolutionRoot = resolutionRoot ?? throw new ArgumentNullException(nameof(resolutionRoot));
		}

		public ILantavoFilePickerWindow CreateFilePickerWindow(LantavoFilePickerMode mode, LantavoMailboxInfo defaultMailbox, bool allowToSwitchMailbox)
		{
			// The mode, mailbox and switching arguments are not passed on; every call yields the
			// same dialog owned by the main window, with a view model of its own from the kernel.
			return new LantavoExtendedFilePickerWindow(_resolutionRoot.Get<LantavoExtendedFilePickerViewModel>()) { Owner = Application.Current.MainWindow };
		}
	}
}
