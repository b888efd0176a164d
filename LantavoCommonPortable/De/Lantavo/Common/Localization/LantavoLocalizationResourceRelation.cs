/*
 * Internal enumeration of six relation kinds, usable only inside this assembly.
 */
namespace De.Lantavo.Common.Localization {
	internal enum LantavoLocalizationResourceRelation {
		Member,
		Tile,
		Button,
		SpecialButton,
		Error,
		Warning,
	}
}
