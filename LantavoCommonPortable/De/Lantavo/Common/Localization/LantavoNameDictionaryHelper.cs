using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace De.Lantavo.Common.Localization {
	public static class LantavoNameDictionaryHelper {
		#region Public methods

		public static string GetDisplayName(IDictionary<CultureInfo, string> nameDictionary, string displayCultureName) {
			// Keys are reduced to culture names. Two entries whose cultures share a Name make
			// ToDictionary throw on the duplicate key.
			return GetDisplayName(nameDictionary.ToDictionary(kv => kv.Key.Name, kv => kv.Value), displayCultureName);
		}

		public static string GetDisplayName(IDictionary<string, string> nameDictionary, string displayCultureName) {
			if (nameDictionary == null) {
				throw new ArgumentNullException("nameDictionary");
			}
			if (displayCultureName == null) {
				throw new ArgumentNullException("displayCultureName");
			}
			string name;
			// An exact culture name match wins outright; relatedness is only scored when there is
			// none.
			if (!nameDictionary.TryGetValue(displayCultureName, out name)) {
				// No exact match, so look for the name whose culture is the most related to the requested culture.
				int thisRelatedness, maxRelatedness = -1;
				// An empty dictionary yields the empty string rather than null.
				string bestName = string.Empty;
				foreach (var keyValuePair in nameDictionary) {
					thisRelatedness = GetRelatedness(keyValuePair.Key, displayCultureName);
					// Strict comparison, so on a tie the first entry in enumeration order is kept.
					// Every entry scores at least 0, so some entry is always picked.
					if (thisRelatedness > maxRelatedness) {
						maxRelatedness = thisRelatedness;
						bestName = keyValuePair.Value;
					}
				}
				name = bestName;
			}
			return name;
		}

		#endregion


		#region Implementation

		/// <summary>
		/// Gets an indicator on how equal the two culture names are.
		/// </summary>
		/// <param name="keyCultureName">The key culture name.</param>
		/// <param name="displayCultureName">The display culture name.</param>
		private static int GetRelatedness(string keyCultureName, string displayCultureName) {
			// If either name yields no culture, the pair scores 0.
			CultureInfo keyCulture = LantavoCultureWrapper.GetCultureInfo(keyCultureName);
			CultureInfo displayCulture = LantavoCultureWrapper.GetCultureInfo(displayCultureName);
			if (keyCulture != null && displayCulture != null) {
				// A specific culture is compared through its parent, e.g. "de-DE" through "de".
				if (!displayCulture.IsNeutralCulture) {
					displayCulture = displayCulture.Parent;
				}
				// Example: key "de" with requested "de-DE" scores 2.
				if (IsPrefixOf(keyCultureName, displayCultureName) || displayCulture.Equals(keyCulture)) {
					// The key names a parent of the requested culture.
					return 2;
				}
				// Example: key "de-AT" with requested "de-DE": the trimmed "de" prefixes "de-AT",
				// so it scores 1.
				if (IsPrefixOf(TrimSuffix(displayCultureName), keyCultureName) || displayCulture.Equals(keyCulture.Parent)) {
					// The key names a sibling or a child of the requested culture.
					return 1;
				}
			}
			return 0;
		}

		private static string TrimSuffix(string tag) {
			int index = tag.LastIndexOf('-');
			// A tag without a hyphen, or starting with one, is returned unchanged.
			if (index <= 0) {
				return tag;
			}
			return tag.Substring(0, index);
		}

		private static bool IsPrefixOf(string prefix, string tag) {
			// Requires a hyphen right after the prefix, so "de" matches "de-AT" but not "den". The
			// length test comes first so the index stays in range.
			return prefix.Length < tag.Length
				&& tag[prefix.Length] == '-'
				&& string.CompareOrdinal(prefix, 0, tag, 0, prefix.Length) == 0;
		}

		#endregion
	}
}
