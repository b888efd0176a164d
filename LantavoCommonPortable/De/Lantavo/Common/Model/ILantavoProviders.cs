/*
 * Gathers in one partial interface the settable references through which the job model reaches
 * file details, workflow settings, targets, media, previews, presets, accounting, secure printing
 * and key material. Every member has a getter and a setter, so each provider can place itself in
 * its slot after the holder exists, and consumers read the slot when they need the service.
 */
using De.Lantavo.Common.Crypto;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The providers the job model reaches its surroundings through. Each controller or provider
    /// sets itself here when it is built; the job model gets this set recursively.
    /// </summary>
    public partial interface ILantavoProviders
    {
        ILantavoServiceCallbackFileDetail FileDetailsProvider { get; set; }
        ILantavoServiceCallbackSetting WorkflowSettingProvider { get; set; }
        /// <summary>
        /// ILantavoTargetProvider extends ILantavoMediaSizeProvider, so one object can fill both
        /// this slot and MediaSizeProvider.
        /// </summary>
        ILantavoTargetProvider TargetProvider { get; set; }
        ILantavoMediaSizeProvider MediaSizeProvider { get; set; }
        ILantavoMediaInfoSubsetProvider MediaInfoSubsetProvider { get; set; }
        ILantavoMediaTagProvider MediaTagProvider { get; set; }
        ILantavoPageSizeProvider PageSizeProvider { get; set; }
        ILantavoPreviewProvider PreviewProvider { get; set; }
        ILantavoPreviewSourceProvider PreviewSourceProvider { get; set; }
        ILantavoPrintQualityPresetProvider PrintQualityPresetProvider { get; set; }
        ILantavoScalingPlacementPresetProvider ScalingPlacementPresetProvider { get; set; }
        ILantavoStampPresetProvider StampPresetProvider { get; set; }
        ILantavoHpglPresetProvider HpglPresetProvider { get; set; }
        ILantavoPsPresetProvider PsPresetProvider { get; set; }
        ILantavoScanQualityPresetProvider ScanQualityPresetProvider { get; set; }
        ILantavoTechnicalLabelPresetProvider TechnicalLabelPresetProvider { get; set; }
        ILantavoFontPresetProvider FontPresetProvider { get; set; }
        /// <summary>
        /// These two slots use the generic list-entry provider with the preset type as argument
        /// instead of a dedicated interface.
        /// </summary>
        ILantavoListEntryProvider<LantavoFoldingPreset> FoldingPresetProvider { get; set; }
        ILantavoListEntryProvider<LantavoFileFormatOutputPreset> FileFormatOutputPresetProvider { get; set; }
        ILantavoUserAccountingProvider UserAccountingProvider { get; set; }
        ILantavoAccountingValidationProvider AccountingValidationProvider { get; set; }
        ILantavoSecurePrintingValidationProvider SecurePrintingValidationProvider { get; set; }
        /// <summary>
        /// The salt changes over time, so callers can get it through GetActualSalt when they need
        /// it instead of holding an earlier byte array.
        /// </summary>
        ILantavoChangingSessionSalt ChangingSessionSaltProvider { get; set; }
        ILantavoMasterSecretEncryptionProvider MasterSecretEncryptionProvider { get; set; }
    }
}
