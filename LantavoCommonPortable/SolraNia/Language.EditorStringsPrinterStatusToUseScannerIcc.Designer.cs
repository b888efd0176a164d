namespace SolraNia {
    public partial class Language {

        public static string _EditorString_PrinterStatusU40000000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU40000000", resourceCulture);
            }
        }
        public static string _EditorString_PrinterStatusU8 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU8", resourceCulture);
            }
        }
        public static string _EditorString_PrinterStatusU80 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU80", resourceCulture);
            }
        }
        public static string _EditorString_PrinterStatusU800 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU800", resourceCulture);
            }
        }
        public static string _EditorString_PrinterStatusU8000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU8000", resourceCulture);
            }
        }
        public static string _EditorString_PrinterStatusU80000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU80000", resourceCulture);
            }
        }
        public static string _EditorString_PrinterStatusU800000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU800000", resourceCulture);
            }
        }
        public static string _EditorString_PrinterStatusU8000000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU8000000", resourceCulture);
            }
        }
        public static string _EditorString_PrinterStatusU80000000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU80000000", resourceCulture);
            }
        }
        public static string _EditorString_PrintJobSeparator {
            get {
                return ResourceManager.GetString("_EditorString_PrintJobSeparator", resourceCulture);
            }
        }
        public static string _EditorString_PrintJobSeparatorSheet {
            get {
                return ResourceManager.GetString("_EditorString_PrintJobSeparatorSheet", resourceCulture);
            }
        }
        public static string _EditorString_PrintModeHeaderAction {
            get {
                return ResourceManager.GetString("_EditorString_PrintModeHeaderAction", resourceCulture);
            }
        }
        public static string _EditorString_PrintModeHeaderCalibrated {
            get {
                return ResourceManager.GetString("_EditorString_PrintModeHeaderCalibrated", resourceCulture);
            }
        }
        public static string _EditorString_PrintModeHeaderDate {
            get {
                return ResourceManager.GetString("_EditorString_PrintModeHeaderDate", resourceCulture);
            }
        }
        public static string _EditorString_PrintModeHeaderName {
            get {
                return ResourceManager.GetString("_EditorString_PrintModeHeaderName", resourceCulture);
            }
        }
        public static string _EditorString_PrintModeHeaderPrinted {
            get {
                return ResourceManager.GetString("_EditorString_PrintModeHeaderPrinted", resourceCulture);
            }
        }
        public static string _EditorString_PrintModeHeaderProcessed {
            get {
                return ResourceManager.GetString("_EditorString_PrintModeHeaderProcessed", resourceCulture);
            }
        }
        public static string _EditorString_PrintModeHeaderUsedBy {
            get {
                return ResourceManager.GetString("_EditorString_PrintModeHeaderUsedBy", resourceCulture);
            }
        }
        public static string _EditorString_PrintModeModifiedHint {
            get {
                return ResourceManager.GetString("_EditorString_PrintModeModifiedHint", resourceCulture);
            }
        }
        public static string _EditorString_PrintModes {
            get {
                return ResourceManager.GetString("_EditorString_PrintModes", resourceCulture);
            }
        }
        public static string _EditorString_PrintModeSelection {
            get {
                return ResourceManager.GetString("_EditorString_PrintModeSelection", resourceCulture);
            }
        }
        public static string _EditorString_PrintModeSelectionText {
            get {
                return ResourceManager.GetString("_EditorString_PrintModeSelectionText", resourceCulture);
            }
        }
        public static string _EditorString_PrintQualityFilter {
            get {
                return ResourceManager.GetString("_EditorString_PrintQualityFilter", resourceCulture);
            }
        }
        public static string _EditorString_PrintQueue {
            get {
                return ResourceManager.GetString("_EditorString_PrintQueue", resourceCulture);
            }
        }
        public static string _EditorString_PrintSetSeparator {
            get {
                return ResourceManager.GetString("_EditorString_PrintSetSeparator", resourceCulture);
            }
        }
        public static string _EditorString_PrintSetSeparatorSheet {
            get {
                return ResourceManager.GetString("_EditorString_PrintSetSeparatorSheet", resourceCulture);
            }
        }
        public static string _EditorString_PrintTarget {
            get {
                return ResourceManager.GetString("_EditorString_PrintTarget", resourceCulture);
            }
        }
        public static string _EditorString_PrintTarget_ToolTip {
            get {
                return ResourceManager.GetString("_EditorString_PrintTarget_ToolTip", resourceCulture);
            }
        }
        public static string _EditorString_PrintTargetText {
            get {
                return ResourceManager.GetString("_EditorString_PrintTargetText", resourceCulture);
            }
        }
        public static string _EditorString_ProcessTarget {
            get {
                return ResourceManager.GetString("_EditorString_ProcessTarget", resourceCulture);
            }
        }
        public static string _EditorString_ProcessTargetText {
            get {
                return ResourceManager.GetString("_EditorString_ProcessTargetText", resourceCulture);
            }
        }
        public static string _EditorString_PsFilter {
            get {
                return ResourceManager.GetString("_EditorString_PsFilter", resourceCulture);
            }
        }
        public static string _EditorString_PsOptions {
            get {
                return ResourceManager.GetString("_EditorString_PsOptions", resourceCulture);
            }
        }
        public static string _EditorString_RasterOptions {
            get {
                return ResourceManager.GetString("_EditorString_RasterOptions", resourceCulture);
            }
        }
        public static string _EditorString_Ready {
            get {
                return ResourceManager.GetString("_EditorString_Ready", resourceCulture);
            }
        }
        public static string _EditorString_Rebooting {
            get {
                return ResourceManager.GetString("_EditorString_Rebooting", resourceCulture);
            }
        }
        public static string _EditorString_RebootPrinolor {
            get {
                return ResourceManager.GetString("_EditorString_RebootPrinolor", resourceCulture);
            }
        }
        public static string _EditorString_Red {
            get {
                return ResourceManager.GetString("_EditorString_Red", resourceCulture);
            }
        }
        public static string _EditorString_Refresh {
            get {
                return ResourceManager.GetString("_EditorString_Refresh", resourceCulture);
            }
        }
        public static string _EditorString_RemainingLength {
            get {
                return ResourceManager.GetString("_EditorString_RemainingLength", resourceCulture);
            }
        }
        public static string _EditorString_RemainingPercentage {
            get {
                return ResourceManager.GetString("_EditorString_RemainingPercentage", resourceCulture);
            }
        }
        public static string _EditorString_RemainingSheets {
            get {
                return ResourceManager.GetString("_EditorString_RemainingSheets", resourceCulture);
            }
        }
        public static string _EditorString_RemainingUnknown {
            get {
                return ResourceManager.GetString("_EditorString_RemainingUnknown", resourceCulture);
            }
        }
        public static string _EditorString_RenamingFileNotPossible_ArgumentException {
            get {
                return ResourceManager.GetString("_EditorString_RenamingFileNotPossible_ArgumentException", resourceCulture);
            }
        }
        public static string _EditorString_RenamingFileNotPossible_IOException_FileAlreadyExist {
            get {
                return ResourceManager.GetString("_EditorString_RenamingFileNotPossible_IOException_FileAlreadyExist", resourceCulture);
            }
        }
        public static string _EditorString_RenamingFileNotPossible_IOException_FileInUse {
            get {
                return ResourceManager.GetString("_EditorString_RenamingFileNotPossible_IOException_FileInUse", resourceCulture);
            }
        }
        public static string _EditorString_RenamingFileNotPossible_IOException_General {
            get {
                return ResourceManager.GetString("_EditorString_RenamingFileNotPossible_IOException_General", resourceCulture);
            }
        }
        public static string _EditorString_ReplaceToner {
            get {
                return ResourceManager.GetString("_EditorString_ReplaceToner", resourceCulture);
            }
        }
        public static string _EditorString_ReplaceTonerDismiss {
            get {
                return ResourceManager.GetString("_EditorString_ReplaceTonerDismiss", resourceCulture);
            }
        }
        public static string _EditorString_RequestMediaTypeAndMinimumSize {
            get {
                return ResourceManager.GetString("_EditorString_RequestMediaTypeAndMinimumSize", resourceCulture);
            }
        }
        public static string _EditorString_RequestMediaTypeAndSize {
            get {
                return ResourceManager.GetString("_EditorString_RequestMediaTypeAndSize", resourceCulture);
            }
        }
        public static string _EditorString_RequestMediaTypeAnySize {
            get {
                return ResourceManager.GetString("_EditorString_RequestMediaTypeAnySize", resourceCulture);
            }
        }
        public static string _EditorString_RequiredString {
            get {
                return ResourceManager.GetString("_EditorString_RequiredString", resourceCulture);
            }
        }
        public static string _EditorString_ResetPrintModeToDefault {
            get {
                return ResourceManager.GetString("_EditorString_ResetPrintModeToDefault", resourceCulture);
            }
        }
        public static string _EditorString_ReversePrintOrder {
            get {
                return ResourceManager.GetString("_EditorString_ReversePrintOrder", resourceCulture);
            }
        }
        public static string _EditorString_RgbOrLabNeededToDisplayControls {
            get {
                return ResourceManager.GetString("_EditorString_RgbOrLabNeededToDisplayControls", resourceCulture);
            }
        }
        public static string _EditorString_RgbOrLabOrGrayNeededToDisplayControls {
            get {
                return ResourceManager.GetString("_EditorString_RgbOrLabOrGrayNeededToDisplayControls", resourceCulture);
            }
        }
        public static string _EditorString_RgbProfiles {
            get {
                return ResourceManager.GetString("_EditorString_RgbProfiles", resourceCulture);
            }
        }
        public static string _EditorString_Role {
            get {
                return ResourceManager.GetString("_EditorString_Role", resourceCulture);
            }
        }
        public static string _EditorString_Roles {
            get {
                return ResourceManager.GetString("_EditorString_Roles", resourceCulture);
            }
        }
        public static string _EditorString_SaveTemplate_Header {
            get {
                return ResourceManager.GetString("_EditorString_SaveTemplate_Header", resourceCulture);
            }
        }
        public static string _EditorString_ScalingCalculator {
            get {
                return ResourceManager.GetString("_EditorString_ScalingCalculator", resourceCulture);
            }
        }
        public static string _EditorString_ScalingCalculatorSourcePaperSize {
            get {
                return ResourceManager.GetString("_EditorString_ScalingCalculatorSourcePaperSize", resourceCulture);
            }
        }
        public static string _EditorString_ScalingCalculatorTargetPaperSize {
            get {
                return ResourceManager.GetString("_EditorString_ScalingCalculatorTargetPaperSize", resourceCulture);
            }
        }
        public static string _EditorString_ScalingOptions {
            get {
                return ResourceManager.GetString("_EditorString_ScalingOptions", resourceCulture);
            }
        }
        public static string _EditorString_ScannerAdministrationSettings {
            get {
                return ResourceManager.GetString("_EditorString_ScannerAdministrationSettings", resourceCulture);
            }
        }
        public static string _EditorString_ScannerVersion {
            get {
                return ResourceManager.GetString("_EditorString_ScannerVersion", resourceCulture);
            }
        }
        public static string _EditorString_ScanQualityFilter {
            get {
                return ResourceManager.GetString("_EditorString_ScanQualityFilter", resourceCulture);
            }
        }
        public static string _EditorString_ScanSizeId_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_ScanSizeId_Tooltip", resourceCulture);
            }
        }
        public static string _EditorString_ScanToFile_ToolTip {
            get {
                return ResourceManager.GetString("_EditorString_ScanToFile_ToolTip", resourceCulture);
            }
        }
        public static string _EditorString_ScanToFileOff {
            get {
                return ResourceManager.GetString("_EditorString_ScanToFileOff", resourceCulture);
            }
        }
        public static string _EditorString_ScanToFileOn {
            get {
                return ResourceManager.GetString("_EditorString_ScanToFileOn", resourceCulture);
            }
        }
        public static string _EditorString_Security {
            get {
                return ResourceManager.GetString("_EditorString_Security", resourceCulture);
            }
        }
        public static string _EditorString_SecurityTokenInvalid {
            get {
                return ResourceManager.GetString("_EditorString_SecurityTokenInvalid", resourceCulture);
            }
        }
        public static string _EditorString_SelectImage {
            get {
                return ResourceManager.GetString("_EditorString_SelectImage", resourceCulture);
            }
        }
        public static string _EditorString_SelectMailbox {
            get {
                return ResourceManager.GetString("_EditorString_SelectMailbox", resourceCulture);
            }
        }
        public static string _EditorString_SelectManufacturer {
            get {
                return ResourceManager.GetString("_EditorString_SelectManufacturer", resourceCulture);
            }
        }
        public static string _EditorString_SelectPosition {
            get {
                return ResourceManager.GetString("_EditorString_SelectPosition", resourceCulture);
            }
        }
        public static string _EditorString_SelectProfile_ToolTip {
            get {
                return ResourceManager.GetString("_EditorString_SelectProfile_ToolTip", resourceCulture);
            }
        }
        public static string _EditorString_SelectScalingFactor {
            get {
                return ResourceManager.GetString("_EditorString_SelectScalingFactor", resourceCulture);
            }
        }
        public static string _EditorString_SelectUsers {
            get {
                return ResourceManager.GetString("_EditorString_SelectUsers", resourceCulture);
            }
        }
        public static string _EditorString_SeparatorSheets {
            get {
                return ResourceManager.GetString("_EditorString_SeparatorSheets", resourceCulture);
            }
        }
        public static string _EditorString_ServerBackOnline {
            get {
                return ResourceManager.GetString("_EditorString_ServerBackOnline", resourceCulture);
            }
        }
        public static string _EditorString_ServerCardReader {
            get {
                return ResourceManager.GetString("_EditorString_ServerCardReader", resourceCulture);
            }
        }
        public static string _EditorString_ServerDetectedCardReaderHint {
            get {
                return ResourceManager.GetString("_EditorString_ServerDetectedCardReaderHint", resourceCulture);
            }
        }
        public static string _EditorString_ServerDetectedCardTypeHint {
            get {
                return ResourceManager.GetString("_EditorString_ServerDetectedCardTypeHint", resourceCulture);
            }
        }
        public static string _EditorString_ServerSettings {
            get {
                return ResourceManager.GetString("_EditorString_ServerSettings", resourceCulture);
            }
        }
        public static string _EditorString_ServiceNumberFallbackValue {
            get {
                return ResourceManager.GetString("_EditorString_ServiceNumberFallbackValue", resourceCulture);
            }
        }
        public static string _EditorString_SetDomainUseSslToTrueTitle {
            get {
                return ResourceManager.GetString("_EditorString_SetDomainUseSslToTrueTitle", resourceCulture);
            }
        }
        public static string _EditorString_SetDomainUseSslToTrueWarning {
            get {
                return ResourceManager.GetString("_EditorString_SetDomainUseSslToTrueWarning", resourceCulture);
            }
        }
        public static string _EditorString_SetDomainUseSslToTrueWarning2 {
            get {
                return ResourceManager.GetString("_EditorString_SetDomainUseSslToTrueWarning2", resourceCulture);
            }
        }
        public static string _EditorString_SetEnforceSecuredPrintToTrueTitle {
            get {
                return ResourceManager.GetString("_EditorString_SetEnforceSecuredPrintToTrueTitle", resourceCulture);
            }
        }
        public static string _EditorString_SetEnforceSecuredPrintToTrueWarning {
            get {
                return ResourceManager.GetString("_EditorString_SetEnforceSecuredPrintToTrueWarning", resourceCulture);
            }
        }
        public static string _EditorString_SetPassword {
            get {
                return ResourceManager.GetString("_EditorString_SetPassword", resourceCulture);
            }
        }
        public static string _EditorString_Settings {
            get {
                return ResourceManager.GetString("_EditorString_Settings", resourceCulture);
            }
        }
        public static string _EditorString_ShortEdgeRangeMaximum {
            get {
                return ResourceManager.GetString("_EditorString_ShortEdgeRangeMaximum", resourceCulture);
            }
        }
        public static string _EditorString_ShortEdgeRangeMinimum {
            get {
                return ResourceManager.GetString("_EditorString_ShortEdgeRangeMinimum", resourceCulture);
            }
        }
        public static string _EditorString_ShortName {
            get {
                return ResourceManager.GetString("_EditorString_ShortName", resourceCulture);
            }
        }
        public static string _EditorString_ShowAoi {
            get {
                return ResourceManager.GetString("_EditorString_ShowAoi", resourceCulture);
            }
        }
        public static string _EditorString_ShowFilterEffects {
            get {
                return ResourceManager.GetString("_EditorString_ShowFilterEffects", resourceCulture);
            }
        }
        public static string _EditorString_ShowGamutWarning {
            get {
                return ResourceManager.GetString("_EditorString_ShowGamutWarning", resourceCulture);
            }
        }
        public static string _EditorString_ShowHint {
            get {
                return ResourceManager.GetString("_EditorString_ShowHint", resourceCulture);
            }
        }
        public static string _EditorString_ShowOverwriteWarning {
            get {
                return ResourceManager.GetString("_EditorString_ShowOverwriteWarning", resourceCulture);
            }
        }
        public static string _EditorString_ShowPreview {
            get {
                return ResourceManager.GetString("_EditorString_ShowPreview", resourceCulture);
            }
        }
        public static string _EditorString_ShowSoftProof {
            get {
                return ResourceManager.GetString("_EditorString_ShowSoftProof", resourceCulture);
            }
        }
        public static string _EditorString_SlowScan {
            get {
                return ResourceManager.GetString("_EditorString_SlowScan", resourceCulture);
            }
        }
        public static string _EditorString_SmartPrinting {
            get {
                return ResourceManager.GetString("_EditorString_SmartPrinting", resourceCulture);
            }
        }
        public static string _EditorString_SoftwareVersion {
            get {
                return ResourceManager.GetString("_EditorString_SoftwareVersion", resourceCulture);
            }
        }
        public static string _EditorString_SortAddedFilesNumerically {
            get {
                return ResourceManager.GetString("_EditorString_SortAddedFilesNumerically", resourceCulture);
            }
        }
        public static string _EditorString_SSL {
            get {
                return ResourceManager.GetString("_EditorString_SSL", resourceCulture);
            }
        }
        public static string _EditorString_StampFilter {
            get {
                return ResourceManager.GetString("_EditorString_StampFilter", resourceCulture);
            }
        }
        public static string _EditorString_StampNoImage {
            get {
                return ResourceManager.GetString("_EditorString_StampNoImage", resourceCulture);
            }
        }
        public static string _EditorString_StampOptions {
            get {
                return ResourceManager.GetString("_EditorString_StampOptions", resourceCulture);
            }
        }
        public static string _EditorString_Standard {
            get {
                return ResourceManager.GetString("_EditorString_Standard", resourceCulture);
            }
        }
        public static string _EditorString_StandardScanSize {
            get {
                return ResourceManager.GetString("_EditorString_StandardScanSize", resourceCulture);
            }
        }
        public static string _EditorString_StartingFrom {
            get {
                return ResourceManager.GetString("_EditorString_StartingFrom", resourceCulture);
            }
        }
        public static string _EditorString_StartingOfflineServer {
            get {
                return ResourceManager.GetString("_EditorString_StartingOfflineServer", resourceCulture);
            }
        }
        public static string _EditorString_Steps {
            get {
                return ResourceManager.GetString("_EditorString_Steps", resourceCulture);
            }
        }
        public static string _EditorString_StoreJobName_Header {
            get {
                return ResourceManager.GetString("_EditorString_StoreJobName_Header", resourceCulture);
            }
        }
        public static string _EditorString_SubmitPausedRole {
            get {
                return ResourceManager.GetString("_EditorString_SubmitPausedRole", resourceCulture);
            }
        }
        public static string _EditorString_SuppliesNumberFallbackValue {
            get {
                return ResourceManager.GetString("_EditorString_SuppliesNumberFallbackValue", resourceCulture);
            }
        }
        public static string _EditorString_Support {
            get {
                return ResourceManager.GetString("_EditorString_Support", resourceCulture);
            }
        }
        public static string _EditorString_SuppressMissingFontsWarning {
            get {
                return ResourceManager.GetString("_EditorString_SuppressMissingFontsWarning", resourceCulture);
            }
        }
        public static string _EditorString_SuppressUnsupportedFileFormatForHighResolutionPreviewWarning {
            get {
                return ResourceManager.GetString("_EditorString_SuppressUnsupportedFileFormatForHighResolutionPreviewWarning", resourceCulture);
            }
        }
        public static string _EditorString_SwitchingConnectionTo {
            get {
                return ResourceManager.GetString("_EditorString_SwitchingConnectionTo", resourceCulture);
            }
        }
        public static string _EditorString_SwitchingToOfflineMode {
            get {
                return ResourceManager.GetString("_EditorString_SwitchingToOfflineMode", resourceCulture);
            }
        }
        public static string _EditorString_SystemNotificationSetup {
            get {
                return ResourceManager.GetString("_EditorString_SystemNotificationSetup", resourceCulture);
            }
        }
        public static string _EditorString_SystemUpdateSubmitted {
            get {
                return ResourceManager.GetString("_EditorString_SystemUpdateSubmitted", resourceCulture);
            }
        }
        public static string _EditorString_SystemUploadDone {
            get {
                return ResourceManager.GetString("_EditorString_SystemUploadDone", resourceCulture);
            }
        }
        public static string _EditorString_SystemUploadError {
            get {
                return ResourceManager.GetString("_EditorString_SystemUploadError", resourceCulture);
            }
        }
        public static string _EditorString_SystemUploadInProgress {
            get {
                return ResourceManager.GetString("_EditorString_SystemUploadInProgress", resourceCulture);
            }
        }
        public static string _EditorString_TargetSelection {
            get {
                return ResourceManager.GetString("_EditorString_TargetSelection", resourceCulture);
            }
        }
        public static string _EditorString_TargetSelectionText {
            get {
                return ResourceManager.GetString("_EditorString_TargetSelectionText", resourceCulture);
            }
        }
        public static string _EditorString_TechnicalLabel_LabelFields {
            get {
                return ResourceManager.GetString("_EditorString_TechnicalLabel_LabelFields", resourceCulture);
            }
        }
        public static string _EditorString_TechnicalLabel_Options {
            get {
                return ResourceManager.GetString("_EditorString_TechnicalLabel_Options", resourceCulture);
            }
        }
        public static string _EditorString_Template {
            get {
                return ResourceManager.GetString("_EditorString_Template", resourceCulture);
            }
        }
        public static string _EditorString_TemplateName {
            get {
                return ResourceManager.GetString("_EditorString_TemplateName", resourceCulture);
            }
        }
        public static string _EditorString_TemplateName_Label {
            get {
                return ResourceManager.GetString("_EditorString_TemplateName_Label", resourceCulture);
            }
        }
        public static string _EditorString_TemplateName_TextBox {
            get {
                return ResourceManager.GetString("_EditorString_TemplateName_TextBox", resourceCulture);
            }
        }
        public static string _EditorString_TemplateSettings {
            get {
                return ResourceManager.GetString("_EditorString_TemplateSettings", resourceCulture);
            }
        }
        public static string _EditorString_TestConnection {
            get {
                return ResourceManager.GetString("_EditorString_TestConnection", resourceCulture);
            }
        }
        public static string _EditorString_TestLdapConnection {
            get {
                return ResourceManager.GetString("_EditorString_TestLdapConnection", resourceCulture);
            }
        }
        public static string _EditorString_TestRecipient {
            get {
                return ResourceManager.GetString("_EditorString_TestRecipient", resourceCulture);
            }
        }
        public static string _EditorString_Theme {
            get {
                return ResourceManager.GetString("_EditorString_Theme", resourceCulture);
            }
        }
        public static string _EditorString_ThisPC {
            get {
                return ResourceManager.GetString("_EditorString_ThisPC", resourceCulture);
            }
        }
        public static string _EditorString_TieredAccountingReport {
            get {
                return ResourceManager.GetString("_EditorString_TieredAccountingReport", resourceCulture);
            }
        }
        public static string _EditorString_TieredAccountingReport_Customer {
            get {
                return ResourceManager.GetString("_EditorString_TieredAccountingReport_Customer", resourceCulture);
            }
        }
        public static string _EditorString_TieredAccountingReport_Date {
            get {
                return ResourceManager.GetString("_EditorString_TieredAccountingReport_Date", resourceCulture);
            }
        }
        public static string _EditorString_TieredAccountingReport_Dealer {
            get {
                return ResourceManager.GetString("_EditorString_TieredAccountingReport_Dealer", resourceCulture);
            }
        }
        public static string _EditorString_TieredAccountingReport_PrinterSerial {
            get {
                return ResourceManager.GetString("_EditorString_TieredAccountingReport_PrinterSerial", resourceCulture);
            }
        }
        public static string _EditorString_TierPrintSubmitted {
            get {
                return ResourceManager.GetString("_EditorString_TierPrintSubmitted", resourceCulture);
            }
        }
        public static string _EditorString_TiersReportSelection {
            get {
                return ResourceManager.GetString("_EditorString_TiersReportSelection", resourceCulture);
            }
        }
        public static string _EditorString_Time {
            get {
                return ResourceManager.GetString("_EditorString_Time", resourceCulture);
            }
        }
        public static string _EditorString_ToggleJobNameEditing_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_ToggleJobNameEditing_Tooltip", resourceCulture);
            }
        }
        public static string _EditorString_TogglePane {
            get {
                return ResourceManager.GetString("_EditorString_TogglePane", resourceCulture);
            }
        }
        public static string _EditorString_ToManyAccountingItems {
            get {
                return ResourceManager.GetString("_EditorString_ToManyAccountingItems", resourceCulture);
            }
        }
        public static string _EditorString_TonerAdded {
            get {
                return ResourceManager.GetString("_EditorString_TonerAdded", resourceCulture);
            }
        }
        public static string _EditorString_TonerLevelDefault {
            get {
                return ResourceManager.GetString("_EditorString_TonerLevelDefault", resourceCulture);
            }
        }
        public static string _EditorString_TotalItems {
            get {
                return ResourceManager.GetString("_EditorString_TotalItems", resourceCulture);
            }
        }
        public static string _EditorString_TrimSheetAll {
            get {
                return ResourceManager.GetString("_EditorString_TrimSheetAll", resourceCulture);
            }
        }
        public static string _EditorString_Troubleshooting {
            get {
                return ResourceManager.GetString("_EditorString_Troubleshooting", resourceCulture);
            }
        }
        public static string _EditorString_TroubleShootingStep {
            get {
                return ResourceManager.GetString("_EditorString_TroubleShootingStep", resourceCulture);
            }
        }
        public static string _EditorString_UnknownMediaText {
            get {
                return ResourceManager.GetString("_EditorString_UnknownMediaText", resourceCulture);
            }
        }
        public static string _EditorString_UnsafeRebootWarning {
            get {
                return ResourceManager.GetString("_EditorString_UnsafeRebootWarning", resourceCulture);
            }
        }
        public static string _EditorString_UnsavedChanges_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_UnsavedChanges_Tooltip", resourceCulture);
            }
        }
        public static string _EditorString_UnsupportedFileFormatForHighResolutionPreview {
            get {
                return ResourceManager.GetString("_EditorString_UnsupportedFileFormatForHighResolutionPreview", resourceCulture);
            }
        }
        public static string _EditorString_UnsupportedFileFormatForHighResolutionPreview2 {
            get {
                return ResourceManager.GetString("_EditorString_UnsupportedFileFormatForHighResolutionPreview2", resourceCulture);
            }
        }
        public static string _EditorString_UpdatePrinolor {
            get {
                return ResourceManager.GetString("_EditorString_UpdatePrinolor", resourceCulture);
            }
        }
        public static string _EditorString_UpdateState_ConfirmUpdate {
            get {
                return ResourceManager.GetString("_EditorString_UpdateState_ConfirmUpdate", resourceCulture);
            }
        }
        public static string _EditorString_UpdateState_ConfirmUpdateDetails {
            get {
                return ResourceManager.GetString("_EditorString_UpdateState_ConfirmUpdateDetails", resourceCulture);
            }
        }
        public static string _EditorString_UpdateState_VerifyingFailed {
            get {
                return ResourceManager.GetString("_EditorString_UpdateState_VerifyingFailed", resourceCulture);
            }
        }
        public static string _EditorString_Updating {
            get {
                return ResourceManager.GetString("_EditorString_Updating", resourceCulture);
            }
        }
        public static string _EditorString_UploadFont {
            get {
                return ResourceManager.GetString("_EditorString_UploadFont", resourceCulture);
            }
        }
        public static string _EditorString_UploadIcc {
            get {
                return ResourceManager.GetString("_EditorString_UploadIcc", resourceCulture);
            }
        }
        public static string _EditorString_UploadImage {
            get {
                return ResourceManager.GetString("_EditorString_UploadImage", resourceCulture);
            }
        }
        public static string _EditorString_UsageSetting {
            get {
                return ResourceManager.GetString("_EditorString_UsageSetting", resourceCulture);
            }
        }
        public static string _EditorString_UseAuthentication {
            get {
                return ResourceManager.GetString("_EditorString_UseAuthentication", resourceCulture);
            }
        }
        public static string _EditorString_UseColorfulIcons {
            get {
                return ResourceManager.GetString("_EditorString_UseColorfulIcons", resourceCulture);
            }
        }
        public static string _EditorString_UseColorfulMode {
            get {
                return ResourceManager.GetString("_EditorString_UseColorfulMode", resourceCulture);
            }
        }
        public static string _EditorString_UseDarkMode {
            get {
                return ResourceManager.GetString("_EditorString_UseDarkMode", resourceCulture);
            }
        }
        public static string _EditorString_UseLightMode {
            get {
                return ResourceManager.GetString("_EditorString_UseLightMode", resourceCulture);
            }
        }
        public static string _EditorString_UseLocalCardType {
            get {
                return ResourceManager.GetString("_EditorString_UseLocalCardType", resourceCulture);
            }
        }
        public static string _EditorString_UseOptions {
            get {
                return ResourceManager.GetString("_EditorString_UseOptions", resourceCulture);
            }
        }
        public static string _EditorString_User {
            get {
                return ResourceManager.GetString("_EditorString_User", resourceCulture);
            }
        }
        public static string _EditorString_UserAccounts {
            get {
                return ResourceManager.GetString("_EditorString_UserAccounts", resourceCulture);
            }
        }
        public static string _EditorString_UserInterfaceMode {
            get {
                return ResourceManager.GetString("_EditorString_UserInterfaceMode", resourceCulture);
            }
        }
        public static string _EditorString_UserLoginTitle {
            get {
                return ResourceManager.GetString("_EditorString_UserLoginTitle", resourceCulture);
            }
        }
        public static string _EditorString_UserLogonTitle {
            get {
                return ResourceManager.GetString("_EditorString_UserLogonTitle", resourceCulture);
            }
        }
        public static string _EditorString_Users {
            get {
                return ResourceManager.GetString("_EditorString_Users", resourceCulture);
            }
        }
        public static string _EditorString_UserTemplate {
            get {
                return ResourceManager.GetString("_EditorString_UserTemplate", resourceCulture);
            }
        }
        public static string _EditorString_UseScannerIcc {
            get {
                return ResourceManager.GetString("_EditorString_UseScannerIcc", resourceCulture);
            }
        }
    }
}
