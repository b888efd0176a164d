using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
  /// <summary>
  /// Klasse für einen Hauptknoten für Favoriten.
  /// </summary>
  public class LantavoRootNodeForFavorites : LantavoRootNode<LantavoLinkWrapper>
  {
    /// <summary>
    /// Konsturktor.
    /// </summary>
    /// <param name="displayName">Der Anzeigename für den Hauptknoten.</param>
    /// <param name="regexesForExcludedFileExtensions">Die vorkompiierlten regulären Ausdrücke der ausgeschlossenen Dateierweiterungen.</param>
    /// <param name="regexesForLinks">Die vorkompiierlten regulären Ausdrücke für die LANTAVO Links.</param>
    /// <param name="parent">Das übergeordnete Stammverzeichnis dieses Elements.</param>
    /// <param name="isExpanded">Gibt an, ob das Element expandiert ist.</param>
    public LantavoRootNodeForFavorites(string displayName, IEnumerable<Regex> regexesForExcludedFileExtensions, IEnumerable<Regex> regexesForLinks, ILantavoDirectoryWrapper parent, bool isExpanded)
      : base(displayName, regexesForExcludedFileExtensions, regexesForLinks, parent, isExpanded)
    {
      // The favourites root uses a fixed FullName. DisplayName takes the passed name, while the
      // base constructor has already set Name to it.
      FullName = @"\Favorites";
      DisplayName = displayName;
    }

    public override bool Equals(object obj)
    {
      // Only another favourites root can be equal to this node.
      if (obj is not LantavoRootNodeForFavorites otherRootNodeForFavorites)
      {
        return false;
      }
      // Names are compared ignoring case, so "Favorites" and "FAVORITES" are the same node.
      return string.Equals(Name, otherRootNodeForFavorites.Name, System.StringComparison.OrdinalIgnoreCase);
    }

    public override int GetHashCode() => base.GetHashCode();

    public static bool operator ==(LantavoRootNodeForFavorites left, LantavoRootNodeForFavorites right)
    {
      // Two nulls are equal, and null is never equal to an instance.
      return left is not null ? left.Equals(right) : right is null;
    }

    public static bool operator !=(LantavoRootNodeForFavorites left, LantavoRootNodeForFavorites right) => !(left == right);
  }
}
