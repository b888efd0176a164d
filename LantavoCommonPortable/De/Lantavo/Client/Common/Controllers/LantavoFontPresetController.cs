/*
 * Keeps the font presets fetched from the service and answers whether a named font is among the
 * active entries. Both checks parse the name with LantavoFontEntry.ParseFontString and return
 * false when parsing fails. Otherwise they look for an entry with a matching font source that
 * IsFontIdentical reports equal to the parsed parts.
 */
using System;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoFontPresetController : LantavoListEntryController<LantavoFontEntry>, ILantavoFontPresetProvider
	{
		/// <summary>
		/// This uses a different base constructor overload from the sibling controllers: only the
		/// fetch call is passed, with null on either side of it, and no add/update call is given.
		/// </summary>
		public LantavoFontPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers) : base(communicationContext, changesManager, connectionController, null, context => context.Execute(service => service.ServiceGetFontPresetsAsync(), "service.ServiceGetFontPresetsAsync()"), null, LantavoChanges.FontPreset)
        {
            if (providers == null)
                throw new ArgumentNullException(nameof(providers));

            providers.FontPresetProvider = this;

            FinalizeConstructor(null, null);
        }

		public bool CheckIfGSRelatedFontIsInstalledOnController(string fontName)
		{
			// Null is tested first so that it raises ArgumentNullException, while an empty or
			// whitespace name raises ArgumentException.
			if (fontName == null)
				throw new ArgumentNullException(nameof(fontName));

			if (string.IsNullOrWhiteSpace(fontName))
				throw new ArgumentException("Unexpected empty font name!", nameof(fontName));

			var parseFontStringResult = LantavoFontEntry.ParseFontString(fontName);
			// Only entries whose source is SuperScanServer or SuperScanOnline count here. A false
			// parse flag in Item1 skips the search entirely.
			return parseFontStringResult.Item1 && ActiveListEntries.FirstOrDefault(x => (x.FontSource == LantavoFontSource.SuperScanServer || x.FontSource == LantavoFontSource.SuperScanOnline) && LantavoFontEntry.IsFontIdentical(x, parseFontStringResult.Item2, parseFontStringResult.Item3)) != null;
		}

		public bool CheckIfFontIsInstalledOnController(string fontName, LantavoFontSource fontSource)
		{
			if (fontName == null)
				throw new ArgumentNullException(nameof(fontName));

			if (string.IsNullOrWhiteSpace(fontName))
				throw new ArgumentException("Unexpected empty font name!", nameof(fontName));

			// A source of None is refused, so the search below always filters on a named source.
			if (fontSource == LantavoFontSource.None)
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Unexpected font source {0}!", fontSource), nameof(fontSource));

			var parseFontStringResult = LantavoFontEntry.ParseFontString(fontName);
			return parseFontStringResult.Item1 && ActiveListEntries.FirstOrDefault(x => x.FontSource == fontSource && LantavoFontEntry.IsFontIdentical(x, parseFontStringResult.Item2, parseFontStringResult.Item3)) != null;
		}

		public virtual bool CheckIfGSRelatedFontIsInstalledLocally(string fontName)
		{
			// The base version always reports true, and a derived class can override it.
			return true;
		}
	}
}
