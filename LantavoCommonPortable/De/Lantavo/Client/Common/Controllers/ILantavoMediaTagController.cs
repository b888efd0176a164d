using System.Collections.ObjectModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Abstrakte Funktionen für eine fake Klasse zur Steuerung von Zugriffen auf emulierte Datensätze vom Typ LantavoMediaTag.
    /// </summary>
    public interface ILantavoMediaTagController : ILantavoController
    {
        /// <summary>
        /// Listet alle <see cref="LantavoTag"/>-Objekte auf. Wird benötigt um z.B. Auswahllisten im Client zu implementieren.
        /// </summary>
        ReadOnlyObservableCollection<LantavoTag> MediaTags { get; }

        /// <summary>
        /// Print mode tags, read-only like MediaTags and usable in the same way for selection
        /// lists.
        /// </summary>
        ReadOnlyObservableCollection<LantavoPrintModeTag> PrintModeTags { get; }

        /// <summary>
        /// Media group displayers, exposed read-only like the tag lists.
        /// </summary>
        ReadOnlyObservableCollection<LantavoMediaGroupDisplayer> MediaGroupDisplayer { get; }
    }
}
