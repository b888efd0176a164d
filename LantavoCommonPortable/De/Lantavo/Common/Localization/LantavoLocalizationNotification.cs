/*
 * Enumerates subject and numbered body-line texts for job, machine and meter notifications.
 */
namespace De.Lantavo.Common.Localization {
	public enum LantavoLocalizationNotification {
		JobSubject,

		JobBodyLine1,

		MachineSubject,

		MachineBodyLine1,

		MachineBodyLine2,

		MachineBodyLine3,

		MeterSubject,

		MeterBodyLine1,

		MeterBodyLine2,

		MeterBodyLine3,

		MeterBodyLine4,

		MeterBodyLine5,
	}
}
