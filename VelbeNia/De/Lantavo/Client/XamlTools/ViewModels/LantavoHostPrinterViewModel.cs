/*
 * Tracks the target controller's host printer and exposes it, whether it supports color, and a
 * UI-bound list of feeder info views for its installed feeders. A change of the printer, of its
 * feeder collection, of a feeder's Installed state or of the media info subsets for the target
 * rebuilds that list on the UI thread. RegisterFeeders keeps one Installed subscription per feeder
 * of the current printer by diffing against _registeredFeeders, and Cleanup detaches the handlers.
 */
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using JetBrains.Annotations;
using Ninject;
using System.Collections.Generic;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
  public class LantavoHostPrinterViewModel : LantavoControlViewModel
  {
    public const string HostPrinterPropertyName = nameof(HostPrinter);
    private readonly ILantavoTargetController _targetController;
    private readonly ILantavoMediaInfoController _mediaInfoController;

    /// <summary>
    /// Feeders whose Installed notifier currently carries FeederInstalled_PropertyChanged; kept in
    /// step with the host printer's feeders by RegisterFeeders.
    /// </summary>
    private readonly List<LantavoFeeder> _registeredFeeders;

    private LantavoInstalledPrinter _hostPrinter;

    public LantavoInstalledPrinter HostPrinter
    {
      get
      {
        return _hostPrinter;
      }
      // The setter does not assign the field itself; RegisterPrinter does, after moving the
      // subscriptions, and the change is raised only for a different instance.
      private set
      {
        if (!ReferenceEquals(value, _hostPrinter))
        {
          RegisterPrinter(value);
          OnPropertyChanged(HostPrinterPropertyName);
        }
      }
    }

    public const string HostPrinterIsColorPrinterPropertyName = nameof(HostPrinterIsColorPrinter);
    private bool _hostPrinterIsColorPrinter;

    public bool HostPrinterIsColorPrinter
    {
      get
      {
        return _hostPrinterIsColorPrinter;
      }
      // Updated in RegisterPrinter for a non-null printer and in TargetController_PropertyChanged,
      // which also sets false when there is no printer.
      private set
      {
        if (_hostPrinterIsColorPrinter != value)
        {
          _hostPrinterIsColorPrinter = value;
          OnPropertyChanged(HostPrinterIsColorPrinterPropertyName);
        }
      }
    }

    /// <summary>
    /// Rebuilt only on the UI thread by RefreshFeederList; holds one main view per installed feeder
    /// of the host printer.
    /// </summary>
    public LantavoObservableCollection<LantavoFeederInfo> Feeders { get; }

    [Inject]
    public LantavoHostPrinterViewModel([NotNull] ILantavoTargetController targetController, [NotNull] ILantavoMediaInfoController mediaInfoController)
    {
      _targetController = targetController ?? throw new ArgumentNullException(nameof(targetController));
      _mediaInfoController = mediaInfoController ?? throw new ArgumentNullException(nameof(mediaInfoController));

      _registeredFeeders = new List<LantavoFeeder>();
      Feeders = new LantavoObservableCollection<LantavoFeederInfo>();

      _targetController.PropertyChanged += TargetController_PropertyChanged;
      _mediaInfoController.MediaInfoSubsetsForTargetChanged += MediaInfoController_MediaInfoSubsetsForTargetChanged;
      // Called directly instead of through the setter, so no PropertyChanged is raised for the
      // initial printer.
      RegisterPrinter(_targetController.HostPrinter);
    }

    private void RegisterPrinter(LantavoInstalledPrinter printer)
    {
      //unregister feeder changed
      if (_hostPrinter != null)
      {
        _hostPrinter.PrinterStateInfo.Feeders.CollectionChanged -= CurrentPrinter_Feeders_CollectionChanged;
      }

      _hostPrinter = printer;

      //register feeder changed
      if (_hostPrinter != null)
      {
        _hostPrinter.PrinterStateInfo.Feeders.CollectionChanged += CurrentPrinter_Feeders_CollectionChanged;
        HostPrinterIsColorPrinter = _hostPrinter.PrinterDescription.SupportsColor;
      }

      // Subscriptions are updated first, then a rebuild of the list is queued; with a null printer
      // all feeder subscriptions are dropped and the list ends up empty.
      RegisterFeeders();
      RefreshFeederList();
    }

    private void RefreshFeederList()
    {
      // UI thread is required because the ObservableCollection will fire events
      LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
      {
        // The entries are cleaned up where they are cleared, so entries added by an earlier
        // rebuild that ran after this refresh was requested are cleaned up as well.
        foreach (var feeder in Feeders)
        {
          feeder.Cleanup(false);
        }

        Feeders.Clear();

        // The field is read when the queued work runs, not when it was requested, so several
        // queued refreshes all build from the latest printer.
        if (_hostPrinter != null)
        {
          // Reachable media subsets are looked up by the printer's id and passed with the
          // printer's media sizes to each view; feeders not installed get no entry.
          var reachableSizes = _mediaInfoController.GetMediaInfoSubsetsForTarget(_hostPrinter.Id);

          foreach (var feeder in _hostPrinter.PrinterStateInfo.Feeders.Where(x => x.Installed.Installed))
          {
            var mainView = new LantavoFeederInfoMainView(feeder, reachableSizes, _hostPrinter.PrinterStateInfo.MediaSizes.MediaSizes);

            Feeders.Add(mainView);
          }
        }
      }).WaitNot(nameof(RefreshFeederList));
    }

    private void RegisterFeeders()
    {
      // Example: registered {A, B} and printer feeders {B, C} give A unsubscribed and removed, C
      // subscribed and added, B untouched, leaving {B, C}. Except and Contains use the feeder
      // type's equality.
      var feedersToUnregister = new List<LantavoFeeder>(_registeredFeeders);

      // With no printer every registered feeder is unregistered.
      if (_hostPrinter != null)
      {
        feedersToUnregister = feedersToUnregister.Except(_hostPrinter.PrinterStateInfo.Feeders).ToList();
      }

      foreach (var feeder in feedersToUnregister)
      {
        feeder.Installed.PropertyChanged -= FeederInstalled_PropertyChanged;
      }

      _registeredFeeders.RemoveAll(feeder => feedersToUnregister.Contains(feeder));

      if (_hostPrinter != null)
      {
        foreach (var feeder in _hostPrinter.PrinterStateInfo.Feeders)
        {
          if (!_registeredFeeders.Contains(feeder))
          {
            feeder.Installed.PropertyChanged += FeederInstalled_PropertyChanged;
            _registeredFeeders.Add(feeder);
          }
        }
      }
    }

    private void TargetController_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e == null)
      {
        return;
      }

      try
      {
        // Only the HostPrinter property of the controller is handled; the color flag is recomputed
        // even when the same printer instance is reported again.
        if (e.PropertyName == HostPrinterPropertyName)
        {
          HostPrinter = _targetController.HostPrinter;
          HostPrinterIsColorPrinter = HostPrinter != null && HostPrinter.PrinterDescription.SupportsColor;
        }
      }
      catch (Exception exception)
      {
        LantavoTracer.TraceException(exception);
      }
    }

    private void CurrentPrinter_Feeders_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      try
      {
        RegisterFeeders();
        RefreshFeederList();
      }
      catch (Exception exception)
      {
        LantavoTracer.TraceException(exception);
      }
    }

    private void FeederInstalled_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Only Installed changes rebuild the list, since only installed feeders are listed.
        if (e.PropertyName == nameof(LantavoFeederInstalled.Installed))
        {
          RefreshFeederList();
        }
      }
      catch (Exception exception)
      {
        LantavoTracer.TraceException(exception);
      }
    }

    private void MediaInfoController_MediaInfoSubsetsForTargetChanged(object sender, EventArgs e)
    {
      try
      {
        RefreshFeederList();
      }
      catch (Exception exception)
      {
        LantavoTracer.TraceException(exception);
      }
    }

    public override void Cleanup()
    {
      _targetController.PropertyChanged -= TargetController_PropertyChanged;
      _mediaInfoController.MediaInfoSubsetsForTargetChanged -= MediaInfoController_MediaInfoSubsetsForTargetChanged;
      // Going through the setter detaches the feeder collection handler and, via RegisterFeeders
      // with no printer, every feeder handler, and raises the HostPrinter change. If the printer
      // was already null the setter does nothing, so the loop below detaches whatever is still
      // registered.
      HostPrinter = null;
      foreach (var registeredFeeder in _registeredFeeders)
      {
        registeredFeeder.Installed.PropertyChanged -= FeederInstalled_PropertyChanged;
      }

      _registeredFeeders.Clear();

      base.Cleanup();
    }
  }
}
