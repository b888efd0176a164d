namespace De.Lantavo.Common.Localization {
	/// <summary>
	/// The text that is to be displayed or is represented by a specific button in a specific context.
	/// </summary>
	/// <remarks>
	/// Use this function if the same button necessarily requires to have a different text representation depending on the context it is used in.
	/// </remarks>
	public enum LantavoLocalizationButton {
		/// <summary>
		/// Values take implicit numbers from 0, so inserting a member shifts the numbers of all
		/// members after it.
		/// </summary>
		Unknown,
		Affirm,
		Negate,
		Confirm,
		Cancel,
		Open,
		Close,
		Create,
		Edit,
		EditUnprinted,
		Reset,
		Save,
		Delete,
		Add,
		Remove,
		SelectAll,
		SelectNone,
		SelectInvert,
		ReverseOrder,
		Submit,
		SubmitPaused,
		Store,
		SubmitUnprinted,
		PauseJob,
		ResumeJob,
		ReopenJob,
		PauseQueue,
		ResumeQueue,
		MoveTop,
		MoveUp,
		MoveDown,
		MoveBottom,
		Scan,
		Copy,
		Print,
		LogOn,
		LogOff,
		/// <summary>
		/// LogIn and LogOut are members distinct from LogOn and LogOff, each with its own text.
		/// </summary>
		LogIn,
		LogOut,
		Start,
		Stop,
		Apply,
		On,
		Off,
		Help,
		Select,
		Overwrite,
		Back,
		Next,
		IgnoreAll,
		Import,
		Export,
		Rename,
		Join,
		Leave,
		NEW,
	}
}
