using De.Lantavo.Common;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
  /// <summary>
  /// Klasse für einen Hauptknoten für Mailboxen.
  /// </summary>
  public class LantavoRootNodeForMailboxes : LantavoRootNode<LantavoMailboxWrapper>
  {
    /// <summary>
    /// Konstruktor.
    /// </summary>
    /// <param name="displayName">Der Anzeigename des Hauptknotens.</param>
    /// <param name="regexesForExcludedFileExtensions">Die vorkompiierlten regulären Ausdrücke der ausgeschlossenen Dateierweiterungen.</param>
    /// <param name="regexesForLinks">Die vorkompiierlten regulären Ausdrücke für die LANTAVO Links.</param>
    /// <param name="parent">Das übergeordnete Stammverzeichnis dieses Elements.</param>
    /// <param name="isExpanded">Gibt an, ob das Element expandiert ist.</param>
    public LantavoRootNodeForMailboxes(string displayName, IEnumerable<Regex> regexesForExcludedFileExtensions, IEnumerable<Regex> regexesForLinks, ILantavoDirectoryWrapper parent, bool isExpanded)
      : base(displayName, regexesForExcludedFileExtensions, regexesForLinks, parent, isExpanded)
    {
      FullName = @"\Mailbox";
      // DisplayName is set to the fixed FullName and not to the passed name. Name still holds the
      // passed name from the base constructor.
      DisplayName = FullName;
    }

    public override void Update()
    {
      // Queued on the dispatcher, so Update returns before UpdateStatus changes.
      LantavoDispatcherHelper.RunNormalPriorityAsync(UpdateMailboxes);
    }

    private void UpdateMailboxes()
    {
      UpdateStatus = LantavoUpdateStatus.Pending;
      UpdateStatus = LantavoUpdateStatus.None;
    }

    /// <summary>
    /// Name is also the equality key, so after renaming, this node compares by the new name.
    /// DisplayName is not touched.
    /// </summary>
    public void UpdateLocalizedName(string localizedName)
    {
      Name = localizedName;
    }

    public override bool Equals(object obj)
    {
      // Only another mailbox root can be equal to this node, and names are compared ignoring case.
      if (obj is not LantavoRootNodeForMailboxes otherRootNodeForMailboxes)
      {
        return false;
      }
      return string.Equals(Name, otherRootNodeForMailboxes.Name, System.StringComparison.OrdinalIgnoreCase);
    }

    public override int GetHashCode() => base.GetHashCode();

    public static bool operator ==(LantavoRootNodeForMailboxes left, LantavoRootNodeForMailboxes right)
    {
      // Two nulls are equal, and null is never equal to an instance.
      return left is not null ? left.Equals(right) : right is null;
    }

    public static bool operator !=(LantavoRootNodeForMailboxes left, LantavoRootNodeForMailboxes right) => !(left == right);
  }
}
