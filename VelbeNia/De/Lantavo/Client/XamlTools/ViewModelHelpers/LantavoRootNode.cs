using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
  /// <summary>
  /// Klasse für einen Filebrowser-Hauptknoten.
  /// </summary>
  /// <typeparam name="T">Der Typ der Unterverzeichnisse.</typeparam>
  public class LantavoRootNode<T> : LantavoDirectoryWrapperBase
  {
    /// <summary>
    /// Konstruktor.
    /// </summary>
    /// <param name="displayName">Der Anzeigename des Hauptknotens.</param>
    /// <param name="regexesForExcludedFileExtensions">Die vorkompiierlten regulären Ausdrücke mit ausgeschlossenen Dateierweiterungen.</param>
    /// <param name="regexesForLinks">Die vorkompiierlten regulären Ausdrücke für die LANTAVO-Links.</param>
    /// <param name="parent">Der Wurzelknoten dieses Sachen, auch "parent" genannt.</param>
    /// <param name="isExpanded">Gibt an, ob das Verzeichnis expandiert ist.</param>
    public LantavoRootNode(string displayName, IEnumerable<Regex> regexesForExcludedFileExtensions, IEnumerable<Regex> regexesForLinks, ILantavoDirectoryWrapper parent, bool isExpanded)
      : base(regexesForExcludedFileExtensions, regexesForLinks, parent, isExpanded) => Name = displayName;

    /// <summary>
    /// Hier wird der Hauptknoten mit der übergebenen Instanz geupdatet.
    /// </summary>
    /// <param name="other">Die Instanz, mit der der Hauptknoten geupdatet wird.</param>
    public override void UpdatePartialDataFrom(ILantavoDirectoryWrapper other)
    {
      // This only checks the argument. Nothing is copied from other, and a root node keeps its own
      // state.
      if (other is null)
      {
        throw new System.ArgumentNullException(nameof(other));
      }
    }

    /// <summary>
    /// Updatet den Hauptknoten. Kann von abgeleiteten Klassen überschrieben werden.
    /// </summary>
    public override void Update()
    {
    }

    public override bool Equals(object obj)
    {
      // Any LantavoRootNode with the same T passes this check, including derived root nodes.
      if (obj is not LantavoRootNode<T> otherRootNode)
      {
        return false;
      }
      // Equality depends only on Name, ignoring case. Children, paths and expansion state are not
      // compared.
      return string.Equals(Name, otherRootNode.Name, System.StringComparison.OrdinalIgnoreCase);
    }

    public override int GetHashCode() => base.GetHashCode();

    public static bool operator ==(LantavoRootNode<T> left, LantavoRootNode<T> right)
    {
      // Two nulls are equal, and null is never equal to an instance.
      return left is not null ? left.Equals(right) : right is null;
    }

    public static bool operator !=(LantavoRootNode<T> left, LantavoRootNode<T> right) => !(left == right);
  }
}
