namespace De.Lantavo.Common.Localization {
	/// <summary>
	/// The context in which the localized wording is to be used.
	/// </summary>
	/// <remarks>
	/// Use this in case the same original text has distinct meanings, e.g. a tile name that matches a purpose of a button.
	/// (And please don't do that). Leave at <see cref="General"/> in all other cases.
	/// </remarks>
	public enum LantavoLocalizationContext {
		/// <summary>
		/// The default context (left out of the resource key); every lookup in Loc uses it.
		/// </summary>
		General,
		Generic = General,
		Neutral = General,
		None = General,
		NONE = General,
		JobInformations,
	}
}
