using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
  /// <summary>
  /// Klasse für einen Dateisystemverzeichnis Hauptknoten.
  /// </summary>
  public class LantavoRootNodeForFileSystemRoot : LantavoRootNode<ILantavoDirectoryWrapper>
  {
    /// <summary>
    /// Konstruktor.
    /// </summary>
    /// <param name="displayName">Der Anzeigename des Hauptknotens.</param>
    /// <param name="regexesForExcludedFileExtensions">Die vorkompiierlten regulären Ausdrücke der ausgeschlossenen Dateierweiterungen.</param>
    /// <param name="regexesForLinks">Die vorkompiierlten regulären Ausdrücke für die LANTAVO Links.</param>
    /// <param name="parent">Das übergeordnete Stammverzeichnis dieses Elements.</param>
    /// <param name="isExpanded">Gibt an, ob das Element expandiert ist.</param>
    public LantavoRootNodeForFileSystemRoot(string displayName, IEnumerable<Regex> regexesForExcludedFileExtensions, IEnumerable<Regex> regexesForLinks, ILantavoDirectoryWrapper parent, bool isExpanded)
      : base(displayName, regexesForExcludedFileExtensions, regexesForLinks, parent, isExpanded)
    {
      FullName = "";
      // DisplayName takes the passed name, which the base constructor has also stored in Name.
      DisplayName = displayName;
    }

    public override bool Equals(object obj)
    {
      // Only another file system root can be equal to this node.
      if (obj is not LantavoRootNodeForFileSystemRoot otherRootNodeForFileSystemRoot)
      {
        return false;
      }
      // Names are compared ignoring case, so renaming the node changes what it is equal to.
      return string.Equals(Name, otherRootNodeForFileSystemRoot.Name, System.StringComparison.OrdinalIgnoreCase);
    }

    public override int GetHashCode() => base.GetHashCode();

    public static bool operator ==(LantavoRootNodeForFileSystemRoot left, LantavoRootNodeForFileSystemRoot right)
    {
      // Two nulls are equal, and null is never equal to an instance.
      return left is not null ? left.Equals(right) : right is null;
    }

    public static bool operator !=(LantavoRootNodeForFileSystemRoot left, LantavoRootNodeForFileSystemRoot right) => !(left == right);
  }
}
