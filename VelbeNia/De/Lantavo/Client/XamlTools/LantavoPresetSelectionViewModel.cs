using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using GalaSoft.MvvmLight.Command;
using Ninject;

namespace De.Lantavo.Client.XamlTools
{
  /// <summary>
  /// Defines the <see cref="LantavoPresetSelectionViewModel"/> class.
  /// </summary>
  [LantavoFeaturePart("PresetAdmin", "PresetSetup")]
  public class LantavoPresetSelectionViewModel : LantavoControlViewModelBase
  {
    #region ** fields

    /// <summary>
    /// The import provider
    /// </summary>
    private readonly ILantavoImportExportPresetsProvider _importExportPresetsProvider;

    /// <summary>
    /// The target controller
    /// </summary>
    private readonly ILantavoTargetController _targetController;

    /// <summary>
    /// The our enabled items
    /// </summary>
    private readonly LantavoEnabledListOfEnabledListEntriesContainer _enabledContainer =
      new LantavoEnabledListOfEnabledListEntriesContainer();

    /// <summary>
    /// The our additional items
    /// </summary>
    private readonly LantavoListOfListEntriesContainer _additionalContainer =
      new LantavoListOfListEntriesContainer();

    /// <summary>
    /// The preset types
    /// </summary>
    private IList<LantavoEnabledListEntriesContainer> _presetTypes;

    #endregion ** fields

    #region ** ctor

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoPresetSelectionViewModel"/> class.
    /// </summary>
    /// <param name="targetController">The target controller.</param>
    /// <param name="importExportPresetsProvider">The import export presets provider.</param>
    /// <exception cref="System.ArgumentNullException">
    /// targetController
    /// or
    /// importExportPresetsProvider
    /// </exception>
    [Inject]
    public LantavoPresetSelectionViewModel(ILantavoTargetController targetController, ILantavoImportExportPresetsProvider importExportPresetsProvider)
    {
      _targetController = targetController ?? throw new ArgumentNullException(nameof(targetController));

      _importExportPresetsProvider = importExportPresetsProvider ?? throw new ArgumentNullException(nameof(importExportPresetsProvider));

      // Keeps the command states in step with the container's IsEnabled. Cleanup removes this
      // handler again.
      _enabledContainer.PropertyChanged += EnabledContainer_PropertyChanged;
    }

    #endregion ** ctor

    #region ** prop

    /// <summary>
    /// Gets or sets the stamp image path.
    /// </summary>
    /// <value>The stamp image path.</value>
    public string StampImagePath { get; set; }

    /// <summary>
    /// Gets or sets the preset types.
    /// </summary>
    /// <value>The preset types.</value>
    public IList<LantavoEnabledListEntriesContainer> PresetTypes
    {
      get => _presetTypes;
      set
      {
        _presetTypes = value;
        RaisePropertyChanged( nameof( PresetTypes ) );
      }
    }

    #endregion ** prop

    #region ** cmds

    /// <summary>
    /// The select none command
    /// </summary>
    private RelayCommand _selectNoneCommand;

    /// <summary>
    /// The select none command
    /// </summary>
    public RelayCommand SelectNoneCommand => _selectNoneCommand ??= new RelayCommand(
        () =>
        {
          try
          {
            SelectNone();
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        },
        () => CanSelectNone(),
        false);

    /// <summary>
    /// The select all command
    /// </summary>
    private RelayCommand _selectAllCommand;

    /// <summary>
    /// The select all command
    /// </summary>
    public RelayCommand SelectAllCommand => _selectAllCommand ??= new RelayCommand(
        () =>
        {
          try
          {
            SelectAll();
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        },
        () => CanSelectAll(),
        false);

    /// <summary>
    /// The ok command
    /// </summary>
    private RelayCommand<Window> _okCommand;

    /// <summary>
    /// The ok command
    /// </summary>
    public RelayCommand<Window> OkCommand => _okCommand ??= new RelayCommand<Window>(
        x =>
      {
        try
        {
          // The window is closed only when the import finishes without throwing. On an exception
          // the error is traced and the dialog stays open. The command parameter must be the
          // dialog window.
          ImportPresets();

          x.Close();
        }
        catch (Exception ex)
        {
          LantavoTracer.TraceException(ex);
        }
      },
        x => CanImportPresets(),
        false);

    /// <summary>
    /// The cancel command
    /// </summary>
    private RelayCommand<Window> _cancelCommand;

    /// <summary>
    /// The cancel command
    /// </summary>
    public RelayCommand<Window> CancelCommand => _cancelCommand ??= new RelayCommand<Window>(
      x =>
      {
        try
        {
          // Cancelling clears the list that PrepareImportPresets published through PresetTypes,
          // and then closes the window.
          CancelImport();

          x.Close();
        }
        catch (Exception ex)
        {
          LantavoTracer.TraceException(ex);
        }
      },
        false);

    #endregion ** cmds

    #region ** event handler

    /// <summary>
    /// Handles the PropertyChanged event of the EnabledContainer control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    private void EnabledContainer_PropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      try
      {
        switch( e.PropertyName )
        {
          // Only a change of the container's IsEnabled affects whether a command can run, so other
          // property changes are ignored.
          case nameof( _enabledContainer.IsEnabled ):
            InformUI();
            break;
        }
      }
      catch( Exception ex )
      {
        LantavoTracer.TraceException( ex );
      }
    }

    #endregion ** event handler

    #region ** methods

    /// <summary>
    /// Informs the UI.
    /// </summary>
    private void InformUI()
    {
      _okCommand?.RaiseCanExecuteChanged();
      _selectAllCommand?.RaiseCanExecuteChanged();
      _selectNoneCommand?.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Resets this instance.
    /// </summary>
    public void Reset()
    {
      CancelImport();
    }

    /// <summary>
    /// Prepares the import presets.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <exception cref="ArgumentNullException">fileName</exception>
    /// <exception cref="ArgumentException">File name is empty;fileName</exception>
    public void PrepareImportPresets( string fileName )
    {
      if( fileName == null )
      {
        throw new ArgumentNullException( nameof( fileName ) );
      }

      if( string.IsNullOrEmpty( fileName ) )
      {
        throw new ArgumentException( "File name is empty", nameof( fileName ) );
      }

      // The provider fills both containers from the file. This has to happen before the folding
      // check below, which can only disable entries that already exist.
      _importExportPresetsProvider.PrepareImportPresetsAsync(
        fileName,
        _enabledContainer,
        _additionalContainer ).Wait();

      var currentPrinter = _targetController?.HostPrinter;
      // A missing printer or missing state info counts as "not installed", so folding presets are
      // switched off in that case too.
      var isInstalled = currentPrinter?.PrinterStateInfo?.Folder.Installed.Installed ?? false;

      if( !isInstalled )
      {
        // Entries are matched by the full type name. More than one match is only logged, and every
        // match is disabled.
        var entries1 = _enabledContainer.Entries
          .Where( x => x.FullName == typeof( LantavoFoldingPreset ).FullName ).ToList();

        if( entries1.Count > 1 )
        {
          LantavoTracer.TraceWarning( "More then 1 folder presets container found!" );
        }

        foreach( var entry in entries1 )
        {
          entry.IsEnabled = false;
        }
      }

      // The entries are published only after the folding entries are disabled, so the view never
      // shows them as selectable. The commands are then refreshed for the new content.
      PresetTypes = _enabledContainer.Entries;
      InformUI();
    }
    /// <summary>
    /// Imports the presets.
    /// </summary>
    private void ImportPresets()
    {
      // Missing resources such as fonts only produce a warning. The import goes ahead either way.
      var warnings = _importExportPresetsProvider.CheckResourcesAsync(
        _enabledContainer ).Result;

      if( !string.IsNullOrEmpty( warnings ) )
      {
        VelbeNia.ShowWarningMessageBox( "_DialogBox_ImportFontsMissing_Message", warnings );
      }

      _importExportPresetsProvider.ApplyImportPresetsAsync(
        _enabledContainer,
        _additionalContainer,
        StampImagePath ).Wait();
    }

    /// <summary>
    /// Determines whether this instance [can import presets].
    /// </summary>
    /// <returns><c>true</c> if this instance [can import presets]; otherwise, <c>false</c>.</returns>
    private bool CanImportPresets()
    {
      // Import needs at least one entry and is blocked only while the container reports IsEnabled
      // as false.
      return _enabledContainer.Entries.Any() && _enabledContainer.IsEnabled != false;
    }

    /// <summary>
    /// Cancels the import.
    /// </summary>
    private void CancelImport()
    {
      PresetTypes.Clear();
    }

    /// <summary>
    /// Selects all.
    /// </summary>
    private void SelectAll()
    {
      foreach( var item in _enabledContainer.Entries )
      {
        item.IsEnabled = true;
      }
    }

    /// <summary>
    /// Determines whether all entries can be selected.
    /// </summary>
    private bool CanSelectAll()
    {
      // Select all is offered unless the container already reports true. An empty list disables
      // it.
      return _enabledContainer.Entries.Any() && _enabledContainer.IsEnabled != true;
    }

    /// <summary>
    /// Selects none.
    /// </summary>
    private void SelectNone()
    {
      foreach( var item in _enabledContainer.Entries )
      {
        item.IsEnabled = false;
      }
    }

    /// <summary>
    /// Determines whether all entries can be deselected.
    /// </summary>
    private bool CanSelectNone()
    {
      // Select none is offered unless the container already reports false. This is the same rule
      // as for import.
      return _enabledContainer.Entries.Any() && _enabledContainer.IsEnabled != false;
    }
    /// <summary>
    /// Defines the common method that releases resources.
    /// </summary>
    public override void Cleanup()
    {
      // Detaching stops the container from calling back into this instance after cleanup.
      _enabledContainer.PropertyChanged -= EnabledContainer_PropertyChanged;

      base.Cleanup();
    }

    #endregion ** methods

  }
}
