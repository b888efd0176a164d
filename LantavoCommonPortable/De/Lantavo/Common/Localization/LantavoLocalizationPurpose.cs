namespace De.Lantavo.Common.Localization {
	/// <summary>
	/// The purpose of the localized wording.
	/// </summary>
	/// <remarks>
	/// Use this function if the same original text has distinct meanings, e.g. a tile name that matches a label text.
	/// (And please don't do that). Leave at <see cref="Content"/> in all other cases.
	/// </remarks>
	public enum LantavoLocalizationPurpose {
		/// <summary>
		/// Indicates that the text is content of UI arbitrary elements.
		/// </summary>
		Content,

		/// <summary>
		/// Indicates that the text describes the name of a thing, for example a tile. Only to be used if conflicts with other text are to be expected.
		/// </summary>
		Name,

		/// <summary>
		/// Indicates that the text is used as a label in the UI.
		/// </summary>
		Label,

		/// <summary>
		/// Indicates that the text is used as a header in the UI.
		/// </summary>
		Header,

		/// <summary>
		/// Indicates that the text is used as a tooltip in the UI.
		/// </summary>
		Tooltip,

		/// <summary>
		/// Indicates that the text is used as a watermark in the UI.
		/// </summary>
		Watermark,

		/// <summary>
		/// Indicates that the text is used as a string below another value that explains the format of that value.
		/// </summary>
		/// <remarks>
		/// For internal use only, please rename or build own extension where applicable.
		/// </remarks>
		Format,
		Display,
		Ui,
		TechnicalDetails,
	}
}
