/*
 * Gathers the client's providers into one object with one settable property per provider. Each
 * property is a plain auto-property with a public setter, so it stays null until something assigns
 * it, and a later assignment replaces the earlier one without notice. The other part of this
 * partial class adds the shared job selection, which unlike these starts with an instance already
 * created.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The one set of providers of a client; the controllers and providers fill it in when the
    /// kernel builds them.
    /// </summary>
    public sealed partial class LantavoProviders : ILantavoProviders
    {
        /// <summary>
        /// The first two members are typed as service callback interfaces; the rest are typed as
        /// provider interfaces.
        /// </summary>
        public ILantavoServiceCallbackFileDetail FileDetailsProvider { get; set; }
        public ILantavoServiceCallbackSetting WorkflowSettingProvider { get; set; }
        public ILantavoTargetProvider TargetProvider { get; set; }
        public ILantavoMediaSizeProvider MediaSizeProvider { get; set; }
        public ILantavoMediaInfoSubsetProvider MediaInfoSubsetProvider { get; set; }
        public ILantavoMediaTagProvider MediaTagProvider { get; set; }
        public ILantavoPageSizeProvider PageSizeProvider { get; set; }
        public ILantavoPreviewProvider PreviewProvider { get; set; }
        public ILantavoPreviewSourceProvider PreviewSourceProvider { get; set; }
        public ILantavoPrintQualityPresetProvider PrintQualityPresetProvider { get; set; }
        public ILantavoScalingPlacementPresetProvider ScalingPlacementPresetProvider { get; set; }
        public ILantavoStampPresetProvider StampPresetProvider { get; set; }
        public ILantavoHpglPresetProvider HpglPresetProvider { get; set; }
        public ILantavoPsPresetProvider PsPresetProvider { get; set; }
        public ILantavoScanQualityPresetProvider ScanQualityPresetProvider { get; set; }
        public ILantavoTechnicalLabelPresetProvider TechnicalLabelPresetProvider { get; set; }
        public ILantavoFontPresetProvider FontPresetProvider { get; set; }
        /// <summary>
        /// The folding and file format output presets share the generic list entry provider type,
        /// closed over their preset class, instead of a dedicated interface each.
        /// </summary>
        public ILantavoListEntryProvider<LantavoFoldingPreset> FoldingPresetProvider { get; set; }
        public ILantavoListEntryProvider<LantavoFileFormatOutputPreset> FileFormatOutputPresetProvider { get; set; }
        public ILantavoUserAccountingProvider UserAccountingProvider { get; set; }
        public ILantavoAccountingValidationProvider AccountingValidationProvider { get; set; }
        public ILantavoSecurePrintingValidationProvider SecurePrintingValidationProvider { get; set; }
        /// <summary>
        /// The session salt and master secret providers are typed from the Crypto namespace, and
        /// like every other member here they hold null until assigned.
        /// </summary>
        public ILantavoChangingSessionSalt ChangingSessionSaltProvider { get; set; }
        public ILantavoMasterSecretEncryptionProvider MasterSecretEncryptionProvider { get; set; }
    }
}
