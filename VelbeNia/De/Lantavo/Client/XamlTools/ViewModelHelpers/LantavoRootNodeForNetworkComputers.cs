/*
 * Keeps the network-computer root node's Directories collection mirrored in a private locked list,
 * so each child computer's PropertyChanged is subscribed while it is a child and unsubscribed once
 * it leaves. After any property change, a child that is a user entry and reports an UpdateStatus
 * of Error has its removal from Directories queued on the dispatcher. That removal then runs the
 * Remove branch, which detaches the handler. Update runs the injected refresh action on the
 * calling thread and then queues a Pending-to-None status change. Equality compares Name without
 * regard to case.
 */
using De.Lantavo.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
  /// <summary>
  /// Klasse für einen Hauptknoten für Netzwerkcomputer.
  /// </summary>
  public class LantavoRootNodeForNetworkComputers : LantavoRootNode<LantavoNetworkComputerWrapper>
  {
    /// <summary>
    /// Guards only the list below; the PropertyChanged subscriptions are changed outside the lock.
    /// </summary>
    private readonly object _registeredNetworkComputersLock = new object();
    /// <summary>
    /// Mirrors the children of Directories that currently carry this node's PropertyChanged
    /// handler; a Reset empties it.
    /// </summary>
    private readonly List<LantavoNetworkComputerWrapper> _registeredNetworkComputers = new List<LantavoNetworkComputerWrapper>();
    /// <summary>
    /// May be null; Update then skips it.
    /// </summary>
    private readonly Action _updateNetworkComputers;

    /// <summary>
    /// Konstruktor.
    /// </summary>
    /// <param name="displayName">Der Anzeigename des Hauptknotens.</param>
    /// <param name="regexesForExcludedFileExtensions">Die vorkompiierlten regulären Ausdrücke der ausgeschlossenen Dateierweiterungen.</param>
    /// <param name="regexesForLinks">Die vorkompiierlten regulären Ausdrücke für die LANTAVO Links.</param>
    /// <param name="parent">Das übergeordnete Stammverzeichnis dieses Elements.</param>
    /// <param name="updateNetworkComputers">Die Action, mit der die Liste der Netzwerkcomputer geupdatet wird.</param>
    /// <param name="isExpanded">Gibt an, ob das Element expandiert ist.</param>
    public LantavoRootNodeForNetworkComputers(string displayName, IEnumerable<Regex> regexesForExcludedFileExtensions, IEnumerable<Regex> regexesForLinks, ILantavoDirectoryWrapper parent, Action updateNetworkComputers, bool isExpanded)
      : base(displayName, regexesForExcludedFileExtensions, regexesForLinks, parent, isExpanded)
    {
      FullName = @"\";
      DisplayName = displayName;
      _updateNetworkComputers = updateNetworkComputers;
      // Only changes raised after this line are mirrored into the list.
      Directories.CollectionChanged += Directories_CollectionChanged;
    }

    private void Directories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      try
      {
        switch (e.Action)
        {
          case NotifyCollectionChangedAction.Add:
            if (e.NewItems is not null)
            {
              // Every item must be a LantavoNetworkComputerWrapper. Any other type throws at the
              // cast, is traced below, and the rest of that batch is skipped.
              foreach (LantavoNetworkComputerWrapper newNetworkComputer in e.NewItems)
              {
                lock (_registeredNetworkComputersLock)
                {
                  _registeredNetworkComputers.Add(newNetworkComputer);
                }

                newNetworkComputer.PropertyChanged += NetworkComputer_PropertyChanged;
              }
            }

            break;

          // Removing an item that was never registered does nothing: List.Remove returns false,
          // which is discarded.
          case NotifyCollectionChangedAction.Remove:
            if (e.OldItems is not null)
            {
              foreach (LantavoNetworkComputerWrapper oldNetworkComputer in e.OldItems)
              {
                lock (_registeredNetworkComputersLock)
                {
                  _ = _registeredNetworkComputers.Remove(oldNetworkComputer);
                }

                oldNetworkComputer.PropertyChanged -= NetworkComputer_PropertyChanged;
              }
            }

            break;

          // Handled as a remove of the old items followed by an add of the new ones; Move has no
          // case because it does not change which items are children.
          case NotifyCollectionChangedAction.Replace:
            if (e.OldItems is not null)
            {
              foreach (LantavoNetworkComputerWrapper oldNetworkComputer in e.OldItems)
              {
                lock (_registeredNetworkComputersLock)
                {
                  _ = _registeredNetworkComputers.Remove(oldNetworkComputer);
                }

                oldNetworkComputer.PropertyChanged -= NetworkComputer_PropertyChanged;
              }
            }
            if (e.NewItems is not null)
            {
              foreach (LantavoNetworkComputerWrapper newNetworkComputer in e.NewItems)
              {
                lock (_registeredNetworkComputersLock)
                {
                  _registeredNetworkComputers.Add(newNetworkComputer);
                }

                newNetworkComputer.PropertyChanged += NetworkComputer_PropertyChanged;
              }
            }

            break;

          case NotifyCollectionChangedAction.Reset:
            lock (_registeredNetworkComputersLock)
            {
              // The snapshot is needed because removing from the list while enumerating it would
              // throw InvalidOperationException; the whole reset runs under one lock.
              var registeredNetworkComputers = _registeredNetworkComputers.ToList();

              foreach (var registeredNetworkComputer in registeredNetworkComputers)
              {
                _ = _registeredNetworkComputers.Remove(registeredNetworkComputer);
                registeredNetworkComputer.PropertyChanged -= NetworkComputer_PropertyChanged;
              }
            }

            break;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void NetworkComputer_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Any property change triggers this check, not only UpdateStatus; entries that are not
        // user entries stay in the tree even in Error.
        if (sender is LantavoNetworkComputerWrapper networkComputer && networkComputer.UpdateStatus == LantavoUpdateStatus.Error && networkComputer.IsUserEntry)
        {
          // Removal is queued on the dispatcher rather than done inside the event, and it raises a
          // Remove change that unsubscribes this handler.
          LantavoDispatcherHelper.RunNormalPriorityAsync(() => Directories.Remove(networkComputer));
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    public override void Update()
    {
      base.Update();
      // Runs synchronously on the caller's thread, before the status change below is queued.
      _updateNetworkComputers?.Invoke();

      LantavoDispatcherHelper.RunNormalPriorityAsync(UpdateNetworkComputers);
    }

    private void UpdateNetworkComputers()
    {
      // The status passes through Pending and ends at None within the single queued call.
      UpdateStatus = LantavoUpdateStatus.Pending;
      UpdateStatus = LantavoUpdateStatus.None;
    }

    public override bool Equals(object obj)
    {
      // Name is compared ordinally ignoring case, so "Network" equals "NETWORK".
      if (obj is not LantavoRootNodeForNetworkComputers otherRootNodeForNetworkComputers)
      {
        return false;
      }
      return string.Equals(Name, otherRootNodeForNetworkComputers.Name, System.StringComparison.OrdinalIgnoreCase);
    }

    public override int GetHashCode() => base.GetHashCode();

    public static bool operator ==(LantavoRootNodeForNetworkComputers left, LantavoRootNodeForNetworkComputers right)
    {
      // Both null gives true and left null with right set gives false; otherwise Equals decides,
      // so (x, null) is false through its type test.
      return left is not null ? left.Equals(right) : right is null;
    }

    public static bool operator !=(LantavoRootNodeForNetworkComputers left, LantavoRootNodeForNetworkComputers right) => !(left == right);
  }
}
