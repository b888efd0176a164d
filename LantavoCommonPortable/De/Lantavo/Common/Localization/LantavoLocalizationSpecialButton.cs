using System;

namespace De.Lantavo.Common.Localization {
	/// <summary>
	/// A special text intended to be placed on a button.
	/// </summary>
	/// <remarks>
	/// Only to be used if the wording is used exclusively on (web) buttons.
	/// New values always need to be appended at the end of the enumeration to prevent breaking changes.
	/// </remarks>
	public enum LantavoLocalizationSpecialButton {
		/// <summary>
		/// The remark on this enum requires new values to be appended, which keeps the existing
		/// numbers stable.
		/// </summary>
		Unknown,
		Abort,
		ActivateAll,
		AddConnection,
		AddExclusion,
		AddFiles,
		AllAsMonday,
		Append,
		Authenticate,
		AutomaticSetup,
		AutoStart,
		ClearSelection,
		ClearStatusMessages,
		Clone,
		Custom,
		DeactivateAll,
		DeselectAll,
		Done,
		EditConnection,
		EditExclusionList,
		EditFeeders,
		EditSet,
		EditUsers,
		Enter,
		EnterPin,
		Export,
		HideAoi,
		Import,
		ImportOverwrite,
		Install,
		Interrupt,
		Interrupted,
		InterruptNetworkPrinting,
		Launch,
		LDAPImport,
		LoadProfLib,
		LoadStoredJob,
		Mailbox,
		ManualSetup,
		New,
		NewJob,
		Normal,
		Options,
		PauseJob,
		PauseQueue,
		ReadCard,
		Reboot,
		RebootAndClean,
		Redo,
		RefreshStatus,
		RemoveFiles,
		Rename,
		Rescan,
		RecallJob,
		Restore,
		ResumeJob,
		ResumeNetworkPrinting,
		ResumeQueue,
		SaveActivated,
		SelectAll,
		SelectFont,
		SecurePrinting,
		ShowAoi,
		ShowHistory,
		ShowQueue,
		Slow,
		Switch,
		Template,
		/// <summary>
		/// Obsolete members are kept rather than removed so the numbers of later members do not
		/// shift.
		/// </summary>
		[Obsolete("Not used anymore")]
		TemplateRecall,
		[Obsolete("Not used anymore")]
		TemplateSave,
		ToTop,
		TrimSheet,
		Undo,
		Update,
		Validate,
		Viewer,
		EmptyMailbox,
		TransferMailbox,
		AddFromMailbox,
		ConnectToMailbox,
		AutoFocus,
		ConcurrentPrint,
		GenerateUniqueName,
		TransferMailboxShort,
		EmptyMailboxShort,
		ConnectToMailboxShort,
		CancelConnectToMailboxShort,
		Browse,
		MakePublic,
		MakePrivate,
		PrintAll,
		OpenTargetFile,
		StartCalibrationWizard,
		Test,
		SendNow,
		JoinDomain,
		LeaveDomain,
		/// <summary>
		/// New members go after this one.
		/// </summary>
		CollectBud,
		None,
		Yes,
	}
}
