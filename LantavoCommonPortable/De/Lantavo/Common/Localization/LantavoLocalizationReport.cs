using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace De.Lantavo.Common.Localization {
	/// <summary>
	/// Helper that gathers information about how the localization has been invoked and what resources have been provided. This can be used to detect missing resources as well as typos.
	/// </summary>
	public static class LantavoLocalizationReport {
		#region Private members

		/// <summary>
		/// Wraps the caller's list without copying it, so later changes to that list show through
		/// here.
		/// </summary>
		private static ReadOnlyCollection<string> _availableResourceKeys;
		/// <summary>
		/// Starts as a full copy of the available keys, separate from the caller's list.
		/// </summary>
		private static List<string> _unusedResourceKeys;
		/// <summary>
		/// Maps a resource key to a list of strings gathered for it.
		/// </summary>
		private static Dictionary<string, List<string>> _missingResourceKeys;
		private static bool _initialized;

		#endregion


		#region Initialization

		/// <summary>
		/// Initializes the class.
		/// </summary>
		/// <param name="availableResourceKeys">The resource keys that are available as resources.</param>
		public static void Initialize(IList<string> availableResourceKeys) {
			// Initialization is one-shot: a second call throws instead of resetting the collected
			// state.
			if (_initialized) {
				throw new InvalidOperationException("The class is already initialized.");
			}
			// ReadOnlyCollection throws ArgumentNullException on a null list, before any field is
			// set, so the class stays uninitialized.
			_availableResourceKeys = new ReadOnlyCollection<string>(availableResourceKeys);
			_unusedResourceKeys = new List<string>(availableResourceKeys);
			_missingResourceKeys = new Dictionary<string, List<string>>();
			// Set last so a throw above leaves the class uninitialized and Initialize can be
			// retried.
			_initialized = true;
		}

		#endregion


		#region Public methods

		public static void ReportMissingResourceKey(string resourceKey, string resourceKeyHint) {
		}

		public static void ReportResourceKeyIssue(string resourceKey, string format, params object[] args) {
		}

		public static string GetResourceKeyHintForTile(LantavoLocalizationTile tile, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context) {
			return null;
		}

		public static string GetResourceKeyHintForButton(LantavoLocalizationButton button, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context) {
			return null;
		}

		public static string GetResourceKeyHintForButton(LantavoLocalizationSpecialButton button, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context) {
			return null;
		}

		public static string GetResourceKeyHintForMember(Type root, string path, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context) {
			return null;
		}

		public static string GetResourceKeyHintForEnum(Enum enumerator, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context) {
			return null;
		}

		#endregion
	}
}
