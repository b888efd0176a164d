using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
  /// <summary>
  /// Objekt mit ausgewählter Seite einer Aufgabenübersicht oder Einzelaufgabe.
  /// </summary>
  public class LantavoUnitaryJobPagePreviewMessageObject
  {
    /// <summary>
    /// Die ausgewählten Seite der Aufgabenübersicht, wenn <c>null</c> wird, wird die letzte ausgewählten Seiten
    /// der Einzelaufgaben zur Vorschau angezeigt.
    /// </summary>
    public LantavoUnitaryJobPage SelectedUnitaryJobPage { get; private set; }

    /// <summary>
    /// Aktiviert die Seitenauswahl in dem Tab <see cref="SelectedUnitaryJobPage"/>.
    /// </summary>
    public bool SelectUnitaryJobPage { get; private set; }

    /// <summary>
    /// Die Aufgabenklasse für den die Vorschau bereitgestellt werden soll.
    /// </summary>
    public LantavoJobTypes JobType { get; private set; }

    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="unitaryJobPage">Die Einzelaufgabe zu denen die Vorschau angezeigt werden soll.</param>
    /// <param name="selectUnitaryJobPage">Legt fest, ob wechselt direkt auf das durch <paramref name="unitaryJobPage"/> gesetzte Einzelaufgabe Tab.</param>
    /// <param name="jobType">Gibt den Auftragstyp an für den die Vorschau bereitgestellt wird.</param>
    private LantavoUnitaryJobPagePreviewMessageObject(LantavoUnitaryJobPage unitaryJobPage, bool selectUnitaryJobPage, LantavoJobTypes jobType)
    {
      // The constructor is private, so instances exist only through CreateFromUnitaryJobPage. The
      // setters are private too, so the values are fixed after creation.
      SelectedUnitaryJobPage = unitaryJobPage;
      SelectUnitaryJobPage = selectUnitaryJobPage;
      JobType = jobType;
    }

    /// <summary>
    /// Erstellt eine Instanz des Typs <see cref="LantavoUnitaryJobPagePreviewMessageObject"/>.
    /// </summary>
    /// <param name="selectedUnitaryJobPage">Die ausgewählten Seite der Aufgabenübersicht, wenn <c>null</c> wird, wird die letzte ausgewählten Seiten
    /// der Einzelaufgaben zur Vorschau angezeigt.</param>
    /// <param name="selectUnitaryJobPage">Legt fest, ob wechselt direkt auf das durch selectedUnitaryJobPage
    /// gesetzte Einzelaufgabe Tab.</param>
    /// <returns>eine Instanz des Typs <see cref="LantavoUnitaryJobPagePreviewMessageObject"/>.</returns>
    public static LantavoUnitaryJobPagePreviewMessageObject CreateFromUnitaryJobPage(LantavoUnitaryJobPage selectedUnitaryJobPage, bool selectUnitaryJobPage)
      => CreateFromUnitaryJobPage(selectedUnitaryJobPage, selectUnitaryJobPage, LantavoJobTypes.Undefined);

    /// <summary>
    /// Erstellt eine Instanz des Typs <see cref="LantavoUnitaryJobPagePreviewMessageObject"/>.
    /// </summary>
    /// <param name="selectedUnitaryJobPage">Die ausgewählten Seite der Aufgabenübersicht, wenn <c>null</c> wird, wird die letzte ausgewählten Seiten
    /// der Einzelaufgaben zur Vorschau angezeigt.</param>
    /// <param name="selectUnitaryJobPage">Legt fest, ob wechselt direkt auf das durch selectedUnitaryJobPage
    /// gesetzte Einzelaufgabe Tab.</param>
    /// <param name="jobType">Gibt den Auftragstyp an für den die Vorschau bereitgestellt wird.</param>
    /// <returns>eine Instanz des Typs <see cref="LantavoUnitaryJobPagePreviewMessageObject"/>.</returns>
    public static LantavoUnitaryJobPagePreviewMessageObject CreateFromUnitaryJobPage(LantavoUnitaryJobPage selectedUnitaryJobPage, bool selectUnitaryJobPage, LantavoJobTypes jobType)
    {
      // Without a page, SelectUnitaryJobPage is forced to false whatever was passed, so no tab
      // switch is requested without a target. Example: (null, true, jobType) yields
      // SelectUnitaryJobPage false. The overload without jobType passes
      // LantavoJobTypes.Undefined.
      return selectedUnitaryJobPage == null ? new LantavoUnitaryJobPagePreviewMessageObject(null, false, jobType) : new LantavoUnitaryJobPagePreviewMessageObject(selectedUnitaryJobPage, selectUnitaryJobPage, jobType);
    }
  }
}
