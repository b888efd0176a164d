using System;
using System.ComponentModel;

namespace De.Lantavo.Common.Localization {
	/// <summary>
	/// Display name attribute whose text is resolved through the localization using the current culture.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Event)]
	public sealed class LocalizedDisplayNameAttribute : DisplayNameAttribute
	{
		#region Private constants

		private const LantavoLocalizationContext _context = LantavoLocalizationContext.General;

		#endregion


		#region Public properties

		public string ResourceKey { get; }

		public string ResourceKeyHint { get; }

		#endregion


		#region Construction and cleanup

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalizedDisplayNameAttribute" /> class.
		/// </summary>
		/// <param name="resourceKey">The resource key.</param>
		public LocalizedDisplayNameAttribute(string resourceKey) {
			// With a plain key no hint is set.
			ResourceKey = resourceKey;
			ResourceKeyHint = null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalizedDisplayNameAttribute" /> class.
		/// </summary>
		/// <param name="root">Type of the root object.</param>
		/// <param name="path">The path to the property values.</param>
		public LocalizedDisplayNameAttribute(Type root, string path)
			: this(root, path, LantavoLocalizationPurpose.Label) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalizedDisplayNameAttribute" /> class.
		/// </summary>
		/// <param name="root">Type of the root object.</param>
		/// <param name="path">The path to the property values.</param>
		/// <param name="purpose">The purpose of the display name.</param>
		public LocalizedDisplayNameAttribute(Type root, string path, LantavoLocalizationPurpose purpose) {
			// Key and hint are computed once, when the attribute is constructed.
			ResourceKey = LantavoLocalization.GetResourceKeyForMember(root, path, purpose, LantavoLocalizationContext.General);
			ResourceKeyHint = LantavoLocalizationReport.GetResourceKeyHintForMember(root, path, purpose, LantavoLocalizationContext.General);
		}

		#endregion


		/// <summary>
		/// Gets the display name of an attribute.
		/// </summary>
		/// <returns>The display name of an attribute.</returns>
		public override string DisplayName {
			get {
				// Resolved on every read so a culture change shows up. The result is also stored
				// in DisplayNameValue so the base value matches what was returned.
				DisplayNameValue = Loc.GetLocalizedStringWithHint(ResourceKey, ResourceKeyHint);
				return DisplayNameValue;
			}
		}
	}
}
