namespace SolraNia {
    public partial class Language {
        
        public static string _EditorString_ConnectionAttempts {
            get {
                return ResourceManager.GetString("_EditorString_ConnectionAttempts", resourceCulture);
            }
        }
        
        public static string _EditorString_ConnectionFolder {
            get {
                return ResourceManager.GetString("_EditorString_ConnectionFolder", resourceCulture);
            }
        }
        
        public static string _EditorString_ConnectionIp {
            get {
                return ResourceManager.GetString("_EditorString_ConnectionIp", resourceCulture);
            }
        }
        
        public static string _EditorString_ConnectionKip {
            get {
                return ResourceManager.GetString("_EditorString_ConnectionKip", resourceCulture);
            }
        }
        
        public static string _EditorString_ConnectionLpr {
            get {
                return ResourceManager.GetString("_EditorString_ConnectionLpr", resourceCulture);
            }
        }
        
        public static string _EditorString_ConnectionLpt {
            get {
                return ResourceManager.GetString("_EditorString_ConnectionLpt", resourceCulture);
            }
        }
        
        public static string _EditorString_ConnectionSettings {
            get {
                return ResourceManager.GetString("_EditorString_ConnectionSettings", resourceCulture);
            }
        }
        
        public static string _EditorString_ConnectionSettingWindowTitle {
            get {
                return ResourceManager.GetString("_EditorString_ConnectionSettingWindowTitle", resourceCulture);
            }
        }
        
        public static string _EditorString_ConnectionStatus {
            get {
                return ResourceManager.GetString("_EditorString_ConnectionStatus", resourceCulture);
            }
        }
        
        public static string _EditorString_ConnectionWindowsPrinter {
            get {
                return ResourceManager.GetString("_EditorString_ConnectionWindowsPrinter", resourceCulture);
            }
        }
        
        public static string _EditorString_Copy {
            get {
                return ResourceManager.GetString("_EditorString_Copy", resourceCulture);
            }
        }
        
        public static string _EditorString_CorrectionTable {
            get {
                return ResourceManager.GetString("_EditorString_CorrectionTable", resourceCulture);
            }
        }
        
        public static string _EditorString_CounterMismatchMessage {
            get {
                return ResourceManager.GetString("_EditorString_CounterMismatchMessage", resourceCulture);
            }
        }
        
        public static string _EditorString_CreateJobTicket {
            get {
                return ResourceManager.GetString("_EditorString_CreateJobTicket", resourceCulture);
            }
        }
        
        public static string _EditorString_CreateNewMailbox {
            get {
                return ResourceManager.GetString("_EditorString_CreateNewMailbox", resourceCulture);
            }
        }
        
        public static string _EditorString_CreatePin {
            get {
                return ResourceManager.GetString("_EditorString_CreatePin", resourceCulture);
            }
        }
        
        public static string _EditorString_CreatePrintModesHint {
            get {
                return ResourceManager.GetString("_EditorString_CreatePrintModesHint", resourceCulture);
            }
        }
        
        public static string _EditorString_CreatePrintModesHint_SaveOnly {
            get {
                return ResourceManager.GetString("_EditorString_CreatePrintModesHint_SaveOnly", resourceCulture);
            }
        }
        
        public static string _EditorString_Credentials {
            get {
                return ResourceManager.GetString("_EditorString_Credentials", resourceCulture);
            }
        }
        
        public static string _EditorString_CropOnPrinter {
            get {
                return ResourceManager.GetString("_EditorString_CropOnPrinter", resourceCulture);
            }
        }
        
        public static string _EditorString_CurrentScanJobFileName_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_CurrentScanJobFileName_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_CurrentScanJobStatus_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_CurrentScanJobStatus_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_Custom {
            get {
                return ResourceManager.GetString("_EditorString_Custom", resourceCulture);
            }
        }
        
        public static string _EditorString_CustomGrayValue {
            get {
                return ResourceManager.GetString("_EditorString_CustomGrayValue", resourceCulture);
            }
        }
        
        public static string _EditorString_CustomScanSize {
            get {
                return ResourceManager.GetString("_EditorString_CustomScanSize", resourceCulture);
            }
        }
        
        public static string _EditorString_CustomValues {
            get {
                return ResourceManager.GetString("_EditorString_CustomValues", resourceCulture);
            }
        }
        
        public static string _EditorString_Cut {
            get {
                return ResourceManager.GetString("_EditorString_Cut", resourceCulture);
            }
        }
        
        public static string _EditorString_CutMode {
            get {
                return ResourceManager.GetString("_EditorString_CutMode", resourceCulture);
            }
        }
        
        public static string _EditorString_CutSelectedItems {
            get {
                return ResourceManager.GetString("_EditorString_CutSelectedItems", resourceCulture);
            }
        }
        
        public static string _EditorString_Cyan {
            get {
                return ResourceManager.GetString("_EditorString_Cyan", resourceCulture);
            }
        }
        
        public static string _EditorString_CyanTiers {
            get {
                return ResourceManager.GetString("_EditorString_CyanTiers", resourceCulture);
            }
        }
        
        public static string _EditorString_CyanTiersSetting {
            get {
                return ResourceManager.GetString("_EditorString_CyanTiersSetting", resourceCulture);
            }
        }
        
        public static string _EditorString_Date {
            get {
                return ResourceManager.GetString("_EditorString_Date", resourceCulture);
            }
        }
        
        public static string _EditorString_DateModified {
            get {
                return ResourceManager.GetString("_EditorString_DateModified", resourceCulture);
            }
        }
        
        public static string _EditorString_DeactivateLastActiveItemTitle {
            get {
                return ResourceManager.GetString("_EditorString_DeactivateLastActiveItemTitle", resourceCulture);
            }
        }
        
        public static string _EditorString_DeactivateLastActiveItemWarning {
            get {
                return ResourceManager.GetString("_EditorString_DeactivateLastActiveItemWarning", resourceCulture);
            }
        }
        
        public static string _EditorString_DeactivateSelectedItems {
            get {
                return ResourceManager.GetString("_EditorString_DeactivateSelectedItems", resourceCulture);
            }
        }
        
        public static string _EditorString_DealerNameFallbackValue {
            get {
                return ResourceManager.GetString("_EditorString_DealerNameFallbackValue", resourceCulture);
            }
        }
        
        public static string _EditorString_DefaultCopyTemplate {
            get {
                return ResourceManager.GetString("_EditorString_DefaultCopyTemplate", resourceCulture);
            }
        }
        
        public static string _EditorString_DefaultDeliveryMode {
            get {
                return ResourceManager.GetString("_EditorString_DefaultDeliveryMode", resourceCulture);
            }
        }
        
        public static string _EditorString_DefaultFilepickerSelection {
            get {
                return ResourceManager.GetString("_EditorString_DefaultFilepickerSelection", resourceCulture);
            }
        }
        
        public static string _EditorString_DefaultPrintTemplate {
            get {
                return ResourceManager.GetString("_EditorString_DefaultPrintTemplate", resourceCulture);
            }
        }
        
        public static string _EditorString_DefaultScanTemplate {
            get {
                return ResourceManager.GetString("_EditorString_DefaultScanTemplate", resourceCulture);
            }
        }
        
        public static string _EditorString_DeleteFiles {
            get {
                return ResourceManager.GetString("_EditorString_DeleteFiles", resourceCulture);
            }
        }
        
        public static string _EditorString_DeleteStampImage {
            get {
                return ResourceManager.GetString("_EditorString_DeleteStampImage", resourceCulture);
            }
        }
        
        public static string _EditorString_DeletingFileNotPossible_IOException_FileInUse {
            get {
                return ResourceManager.GetString("_EditorString_DeletingFileNotPossible_IOException_FileInUse", resourceCulture);
            }
        }
        
        public static string _EditorString_DeletingFileNotPossible_IOException_General {
            get {
                return ResourceManager.GetString("_EditorString_DeletingFileNotPossible_IOException_General", resourceCulture);
            }
        }
        
        public static string _EditorString_DeletingFiles_Question {
            get {
                return ResourceManager.GetString("_EditorString_DeletingFiles_Question", resourceCulture);
            }
        }
        
        public static string _EditorString_DemoMode {
            get {
                return ResourceManager.GetString("_EditorString_DemoMode", resourceCulture);
            }
        }
        
        public static string _EditorString_DemoMode_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_DemoMode_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_Despeckle {
            get {
                return ResourceManager.GetString("_EditorString_Despeckle", resourceCulture);
            }
        }
        
        public static string _EditorString_DestinationPageFormat {
            get {
                return ResourceManager.GetString("_EditorString_DestinationPageFormat", resourceCulture);
            }
        }
        
        public static string _EditorString_DetectColor {
            get {
                return ResourceManager.GetString("_EditorString_DetectColor", resourceCulture);
            }
        }
        
        public static string _EditorString_Dimensions {
            get {
                return ResourceManager.GetString("_EditorString_Dimensions", resourceCulture);
            }
        }
        
        public static string _EditorString_DomainCardNumberFieldName_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_DomainCardNumberFieldName_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_DomainName {
            get {
                return ResourceManager.GetString("_EditorString_DomainName", resourceCulture);
            }
        }
        
        public static string _EditorString_DoNesting {
            get {
                return ResourceManager.GetString("_EditorString_DoNesting", resourceCulture);
            }
        }
        
        public static string _EditorString_DoNotPrint {
            get {
                return ResourceManager.GetString("_EditorString_DoNotPrint", resourceCulture);
            }
        }
        
        public static string _EditorString_DoNotShowIntro {
            get {
                return ResourceManager.GetString("_EditorString_DoNotShowIntro", resourceCulture);
            }
        }
        
        public static string _EditorString_DoTwoUpPrinting {
            get {
                return ResourceManager.GetString("_EditorString_DoTwoUpPrinting", resourceCulture);
            }
        }
        
        public static string _EditorString_Downloads {
            get {
                return ResourceManager.GetString("_EditorString_Downloads", resourceCulture);
            }
        }
        
        public static string _EditorString_EditFileFormatOutputPresets {
            get {
                return ResourceManager.GetString("_EditorString_EditFileFormatOutputPresets", resourceCulture);
            }
        }
        
        public static string _EditorString_EditFileFormatPresets {
            get {
                return ResourceManager.GetString("_EditorString_EditFileFormatPresets", resourceCulture);
            }
        }
        
        public static string _EditorString_EditFoldingPresets {
            get {
                return ResourceManager.GetString("_EditorString_EditFoldingPresets", resourceCulture);
            }
        }
        
        public static string _EditorString_EditHpglPresets {
            get {
                return ResourceManager.GetString("_EditorString_EditHpglPresets", resourceCulture);
            }
        }
        
        public static string _EditorString_EditJobNotification {
            get {
                return ResourceManager.GetString("_EditorString_EditJobNotification", resourceCulture);
            }
        }
        
        public static string _EditorString_EditMachineNotification {
            get {
                return ResourceManager.GetString("_EditorString_EditMachineNotification", resourceCulture);
            }
        }
        
        public static string _EditorString_EditMedia {
            get {
                return ResourceManager.GetString("_EditorString_EditMedia", resourceCulture);
            }
        }
        
        public static string _EditorString_EditMeteredNotification {
            get {
                return ResourceManager.GetString("_EditorString_EditMeteredNotification", resourceCulture);
            }
        }
        
        public static string _EditorString_EditPageSizes {
            get {
                return ResourceManager.GetString("_EditorString_EditPageSizes", resourceCulture);
            }
        }
        
        public static string _EditorString_EditPrintQualityPresets {
            get {
                return ResourceManager.GetString("_EditorString_EditPrintQualityPresets", resourceCulture);
            }
        }
        
        public static string _EditorString_EditPsPresets {
            get {
                return ResourceManager.GetString("_EditorString_EditPsPresets", resourceCulture);
            }
        }
        
        public static string _EditorString_EditScalingPresets {
            get {
                return ResourceManager.GetString("_EditorString_EditScalingPresets", resourceCulture);
            }
        }
        
        public static string _EditorString_EditScanQualityPresets {
            get {
                return ResourceManager.GetString("_EditorString_EditScanQualityPresets", resourceCulture);
            }
        }
        
        public static string _EditorString_EditSet {
            get {
                return ResourceManager.GetString("_EditorString_EditSet", resourceCulture);
            }
        }
        
        public static string _EditorString_EditStampPresets {
            get {
                return ResourceManager.GetString("_EditorString_EditStampPresets", resourceCulture);
            }
        }
        
        public static string _EditorString_EditTechnicalLabelPresets {
            get {
                return ResourceManager.GetString("_EditorString_EditTechnicalLabelPresets", resourceCulture);
            }
        }
        
        public static string _EditorString_EditTemplates {
            get {
                return ResourceManager.GetString("_EditorString_EditTemplates", resourceCulture);
            }
        }
        
        public static string _EditorString_EmailAccountSettings {
            get {
                return ResourceManager.GetString("_EditorString_EmailAccountSettings", resourceCulture);
            }
        }
        
        public static string _EditorString_EmailCheckInterval {
            get {
                return ResourceManager.GetString("_EditorString_EmailCheckInterval", resourceCulture);
            }
        }
        
        public static string _EditorString_EMailRecipientGeneralMessage {
            get {
                return ResourceManager.GetString("_EditorString_EMailRecipientGeneralMessage", resourceCulture);
            }
        }
        
        public static string _EditorString_EMailRecipientScanMessage {
            get {
                return ResourceManager.GetString("_EditorString_EMailRecipientScanMessage", resourceCulture);
            }
        }
        
        public static string _EditorString_EMailRecipientTestMessage {
            get {
                return ResourceManager.GetString("_EditorString_EMailRecipientTestMessage", resourceCulture);
            }
        }
        
        public static string _EditorString_EmptyFeederText {
            get {
                return ResourceManager.GetString("_EditorString_EmptyFeederText", resourceCulture);
            }
        }
        
        public static string _EditorString_EmptyMailbox {
            get {
                return ResourceManager.GetString("_EditorString_EmptyMailbox", resourceCulture);
            }
        }
        
        public static string _EditorString_EmptyMailboxTitle {
            get {
                return ResourceManager.GetString("_EditorString_EmptyMailboxTitle", resourceCulture);
            }
        }
        
        public static string _EditorString_EnableFontFallbackOverwrite {
            get {
                return ResourceManager.GetString("_EditorString_EnableFontFallbackOverwrite", resourceCulture);
            }
        }
        
        public static string _EditorString_EnableGuestUserTitle {
            get {
                return ResourceManager.GetString("_EditorString_EnableGuestUserTitle", resourceCulture);
            }
        }
        
        public static string _EditorString_EnableGuestUserWarning {
            get {
                return ResourceManager.GetString("_EditorString_EnableGuestUserWarning", resourceCulture);
            }
        }
        
        public static string _EditorString_EnterPin {
            get {
                return ResourceManager.GetString("_EditorString_EnterPin", resourceCulture);
            }
        }
        
        public static string _EditorString_EntryChangedExternally {
            get {
                return ResourceManager.GetString("_EditorString_EntryChangedExternally", resourceCulture);
            }
        }
        
        public static string _EditorString_EntryManagedByLdapServer {
            get {
                return ResourceManager.GetString("_EditorString_EntryManagedByLdapServer", resourceCulture);
            }
        }
        
        public static string _EditorString_EULA {
            get {
                return ResourceManager.GetString("_EditorString_EULA", resourceCulture);
            }
        }
        
        public static string _EditorString_EULACaption {
            get {
                return ResourceManager.GetString("_EditorString_EULACaption", resourceCulture);
            }
        }
        
        public static string _EditorString_EventTimerActive {
            get {
                return ResourceManager.GetString("_EditorString_EventTimerActive", resourceCulture);
            }
        }
        
        public static string _EditorString_Exact {
            get {
                return ResourceManager.GetString("_EditorString_Exact", resourceCulture);
            }
        }
        
        public static string _EditorString_ExcludeSpecificFilesLabel {
            get {
                return ResourceManager.GetString("_EditorString_ExcludeSpecificFilesLabel", resourceCulture);
            }
        }
        
        public static string _EditorString_Exit {
            get {
                return ResourceManager.GetString("_EditorString_Exit", resourceCulture);
            }
        }
        
        public static string _EditorString_Extension {
            get {
                return ResourceManager.GetString("_EditorString_Extension", resourceCulture);
            }
        }
        
        public static string _EditorString_FallbackFont {
            get {
                return ResourceManager.GetString("_EditorString_FallbackFont", resourceCulture);
            }
        }
        
        public static string _EditorString_Favorites {
            get {
                return ResourceManager.GetString("_EditorString_Favorites", resourceCulture);
            }
        }
        
        public static string _EditorString_FeatureNumber {
            get {
                return ResourceManager.GetString("_EditorString_FeatureNumber", resourceCulture);
            }
        }
        
        public static string _EditorString_Feeders {
            get {
                return ResourceManager.GetString("_EditorString_Feeders", resourceCulture);
            }
        }
        
        public static string _EditorString_FileAlreadyExists {
            get {
                return ResourceManager.GetString("_EditorString_FileAlreadyExists", resourceCulture);
            }
        }
        
        public static string _EditorString_FileAlreadyExistsWithParameters {
            get {
                return ResourceManager.GetString("_EditorString_FileAlreadyExistsWithParameters", resourceCulture);
            }
        }
        
        public static string _EditorString_FileExclusionList {
            get {
                return ResourceManager.GetString("_EditorString_FileExclusionList", resourceCulture);
            }
        }
        
        public static string _EditorString_FileExclusions {
            get {
                return ResourceManager.GetString("_EditorString_FileExclusions", resourceCulture);
            }
        }
        
        public static string _EditorString_FileFormatArchiving {
            get {
                return ResourceManager.GetString("_EditorString_FileFormatArchiving", resourceCulture);
            }
        }
        
        public static string _EditorString_FileFormatCompression {
            get {
                return ResourceManager.GetString("_EditorString_FileFormatCompression", resourceCulture);
            }
        }
        
        public static string _EditorString_FileFormatFileType {
            get {
                return ResourceManager.GetString("_EditorString_FileFormatFileType", resourceCulture);
            }
        }
        
        public static string _EditorString_FileFormatPdfSecurityHint {
            get {
                return ResourceManager.GetString("_EditorString_FileFormatPdfSecurityHint", resourceCulture);
            }
        }
        
        public static string _EditorString_FileFormatSecurity {
            get {
                return ResourceManager.GetString("_EditorString_FileFormatSecurity", resourceCulture);
            }
        }
        
        public static string _EditorString_FileImportMode {
            get {
                return ResourceManager.GetString("_EditorString_FileImportMode", resourceCulture);
            }
        }
        
        public static string _EditorString_FileReamingTool {
            get {
                return ResourceManager.GetString("_EditorString_FileReamingTool", resourceCulture);
            }
        }
        
        public static string _EditorString_Files {
            get {
                return ResourceManager.GetString("_EditorString_Files", resourceCulture);
            }
        }
        
        public static string _EditorString_FileSelectionMode {
            get {
                return ResourceManager.GetString("_EditorString_FileSelectionMode", resourceCulture);
            }
        }
        
        public static string _EditorString_FileType {
            get {
                return ResourceManager.GetString("_EditorString_FileType", resourceCulture);
            }
        }
        
        public static string _EditorString_Finish {
            get {
                return ResourceManager.GetString("_EditorString_Finish", resourceCulture);
            }
        }
        
        public static string _EditorString_FinishText {
            get {
                return ResourceManager.GetString("_EditorString_FinishText", resourceCulture);
            }
        }
        
        public static string _EditorString_FitOnScreen {
            get {
                return ResourceManager.GetString("_EditorString_FitOnScreen", resourceCulture);
            }
        }
        
        public static string _EditorString_FontUpload {
            get {
                return ResourceManager.GetString("_EditorString_FontUpload", resourceCulture);
            }
        }
        
        public static string _EditorString_FontUpload_Warning {
            get {
                return ResourceManager.GetString("_EditorString_FontUpload_Warning", resourceCulture);
            }
        }
        
        public static string _EditorString_GeneralFileSetting {
            get {
                return ResourceManager.GetString("_EditorString_GeneralFileSetting", resourceCulture);
            }
        }
        
        public static string _EditorString_GlobalAccountingSettings {
            get {
                return ResourceManager.GetString("_EditorString_GlobalAccountingSettings", resourceCulture);
            }
        }
        
        public static string _EditorString_Gray {
            get {
                return ResourceManager.GetString("_EditorString_Gray", resourceCulture);
            }
        }
        
        public static string _EditorString_GrayNeededToDisplayControls {
            get {
                return ResourceManager.GetString("_EditorString_GrayNeededToDisplayControls", resourceCulture);
            }
        }
        
        public static string _EditorString_Green {
            get {
                return ResourceManager.GetString("_EditorString_Green", resourceCulture);
            }
        }
        
        public static string _EditorString_GreenRed {
            get {
                return ResourceManager.GetString("_EditorString_GreenRed", resourceCulture);
            }
        }
        
        public static string _EditorString_GuestPrinter {
            get {
                return ResourceManager.GetString("_EditorString_GuestPrinter", resourceCulture);
            }
        }
        
        public static string _EditorString_GuestPrinterNetworkConnection {
            get {
                return ResourceManager.GetString("_EditorString_GuestPrinterNetworkConnection", resourceCulture);
            }
        }
        
        public static string _EditorString_GuestPrinterSavingPrompt {
            get {
                return ResourceManager.GetString("_EditorString_GuestPrinterSavingPrompt", resourceCulture);
            }
        }
        
        public static string _EditorString_Guides {
            get {
                return ResourceManager.GetString("_EditorString_Guides", resourceCulture);
            }
        }
        
        public static string _EditorString_HdiOptions {
            get {
                return ResourceManager.GetString("_EditorString_HdiOptions", resourceCulture);
            }
        }
        
        public static string _EditorString_Help {
            get {
                return ResourceManager.GetString("_EditorString_Help", resourceCulture);
            }
        }
        
        public static string _EditorString_HistoryQueue {
            get {
                return ResourceManager.GetString("_EditorString_HistoryQueue", resourceCulture);
            }
        }
        
        public static string _EditorString_Hostname {
            get {
                return ResourceManager.GetString("_EditorString_Hostname", resourceCulture);
            }
        }
        
        public static string _EditorString_HostnameOrIpAddress {
            get {
                return ResourceManager.GetString("_EditorString_HostnameOrIpAddress", resourceCulture);
            }
        }
        
        public static string _EditorString_Hotfolder {
            get {
                return ResourceManager.GetString("_EditorString_Hotfolder", resourceCulture);
            }
        }
        
        public static string _EditorString_HowTo {
            get {
                return ResourceManager.GetString("_EditorString_HowTo", resourceCulture);
            }
        }
        
        public static string _EditorString_HpglFilter {
            get {
                return ResourceManager.GetString("_EditorString_HpglFilter", resourceCulture);
            }
        }
        
        public static string _EditorString_HpglOptions {
            get {
                return ResourceManager.GetString("_EditorString_HpglOptions", resourceCulture);
            }
        }
        
        public static string _EditorString_IccProfilesAlreadyAvailable {
            get {
                return ResourceManager.GetString("_EditorString_IccProfilesAlreadyAvailable", resourceCulture);
            }
        }
        
        public static string _EditorString_IdleTimerActive {
            get {
                return ResourceManager.GetString("_EditorString_IdleTimerActive", resourceCulture);
            }
        }
        
        public static string _EditorString_IgnoreBorders {
            get {
                return ResourceManager.GetString("_EditorString_IgnoreBorders", resourceCulture);
            }
        }
        
        public static string _EditorString_IgnoreWarning {
            get {
                return ResourceManager.GetString("_EditorString_IgnoreWarning", resourceCulture);
            }
        }
        
        public static string _EditorString_ImageSize {
            get {
                return ResourceManager.GetString("_EditorString_ImageSize", resourceCulture);
            }
        }
        
        public static string _EditorString_ImageTextPlacement {
            get {
                return ResourceManager.GetString("_EditorString_ImageTextPlacement", resourceCulture);
            }
        }
        
        public static string _EditorString_ImportExport {
            get {
                return ResourceManager.GetString("_EditorString_ImportExport", resourceCulture);
            }
        }
        
        public static string _EditorString_ImportExportPresets {
            get {
                return ResourceManager.GetString("_EditorString_ImportExportPresets", resourceCulture);
            }
        }
        
        public static string _EditorString_Information {
            get {
                return ResourceManager.GetString("_EditorString_Information", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationPaneAreaOnlyPartlyCalculated_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_InformationPaneAreaOnlyPartlyCalculated_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationPaneColorPages_Header {
            get {
                return ResourceManager.GetString("_EditorString_InformationPaneColorPages_Header", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationPaneCustomSize_Label {
            get {
                return ResourceManager.GetString("_EditorString_InformationPaneCustomSize_Label", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationPaneEstimatedPrintingTime_Header {
            get {
                return ResourceManager.GetString("_EditorString_InformationPaneEstimatedPrintingTime_Header", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationPaneEstimatedPrintingTime_Label {
            get {
                return ResourceManager.GetString("_EditorString_InformationPaneEstimatedPrintingTime_Label", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationPaneEstimatedPrintingTime_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_InformationPaneEstimatedPrintingTime_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationPaneLengthOnlyPartlyCalculated_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_InformationPaneLengthOnlyPartlyCalculated_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationPaneLessThanOneMinute_Label {
            get {
                return ResourceManager.GetString("_EditorString_InformationPaneLessThanOneMinute_Label", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationPaneMonoPages_Header {
            get {
                return ResourceManager.GetString("_EditorString_InformationPaneMonoPages_Header", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationPaneNoAreaCalculationPossible_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_InformationPaneNoAreaCalculationPossible_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationPaneNoAreaCalculationPossibleDueToLength_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_InformationPaneNoAreaCalculationPossibleDueToLength_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationPaneNoItems_Watermark {
            get {
                return ResourceManager.GetString("_EditorString_InformationPaneNoItems_Watermark", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationPaneNotAvailable_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_InformationPaneNotAvailable_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationPanePagesByColorMode_Header {
            get {
                return ResourceManager.GetString("_EditorString_InformationPanePagesByColorMode_Header", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationPanePagesMedia_Header {
            get {
                return ResourceManager.GetString("_EditorString_InformationPanePagesMedia_Header", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationPaneTotalMonoPages_Label {
            get {
                return ResourceManager.GetString("_EditorString_InformationPaneTotalMonoPages_Label", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationTotalColorPages_Label {
            get {
                return ResourceManager.GetString("_EditorString_InformationTotalColorPages_Label", resourceCulture);
            }
        }
        
        public static string _EditorString_InformationTotalPages_Label {
            get {
                return ResourceManager.GetString("_EditorString_InformationTotalPages_Label", resourceCulture);
            }
        }
        
        public static string _EditorString_InfoSheetSubmitted {
            get {
                return ResourceManager.GetString("_EditorString_InfoSheetSubmitted", resourceCulture);
            }
        }
        
        public static string _EditorString_InProgress {
            get {
                return ResourceManager.GetString("_EditorString_InProgress", resourceCulture);
            }
        }
        
        public static string _EditorString_InstallerItems_DatabaseAndPresets {
            get {
                return ResourceManager.GetString("_EditorString_InstallerItems_DatabaseAndPresets", resourceCulture);
            }
        }
        
        public static string _EditorString_Introduction {
            get {
                return ResourceManager.GetString("_EditorString_Introduction", resourceCulture);
            }
        }
        
        public static string _EditorString_Invalid {
            get {
                return ResourceManager.GetString("_EditorString_Invalid", resourceCulture);
            }
        }
        
        public static string _EditorString_Invert {
            get {
                return ResourceManager.GetString("_EditorString_Invert", resourceCulture);
            }
        }
        
        public static string _EditorString_IPv4Configuration {
            get {
                return ResourceManager.GetString("_EditorString_IPv4Configuration", resourceCulture);
            }
        }
        
        public static string _EditorString_IPv6Configuration {
            get {
                return ResourceManager.GetString("_EditorString_IPv6Configuration", resourceCulture);
            }
        }
        
        public static string _EditorString_IsActive {
            get {
                return ResourceManager.GetString("_EditorString_IsActive", resourceCulture);
            }
        }
        
        public static string _EditorString_IsColorFalse {
            get {
                return ResourceManager.GetString("_EditorString_IsColorFalse", resourceCulture);
            }
        }
        
        public static string _EditorString_IsColorTrue {
            get {
                return ResourceManager.GetString("_EditorString_IsColorTrue", resourceCulture);
            }
        }
        
        public static string _EditorString_IsOversized_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_IsOversized_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_IsPrivate {
            get {
                return ResourceManager.GetString("_EditorString_IsPrivate", resourceCulture);
            }
        }
        
        public static string _EditorString_ItemImportWarning {
            get {
                return ResourceManager.GetString("_EditorString_ItemImportWarning", resourceCulture);
            }
        }
        
        public static string _EditorString_ItemImportWarningTitle {
            get {
                return ResourceManager.GetString("_EditorString_ItemImportWarningTitle", resourceCulture);
            }
        }
        
        public static string _EditorString_JobRetrieval {
            get {
                return ResourceManager.GetString("_EditorString_JobRetrieval", resourceCulture);
            }
        }
        
        public static string _EditorString_JobSubmitted {
            get {
                return ResourceManager.GetString("_EditorString_JobSubmitted", resourceCulture);
            }
        }
        
        public static string _EditorString_JobTicketSetup {
            get {
                return ResourceManager.GetString("_EditorString_JobTicketSetup", resourceCulture);
            }
        }
        
        public static string _EditorString_JobTitleBuildSheet {
            get {
                return ResourceManager.GetString("_EditorString_JobTitleBuildSheet", resourceCulture);
            }
        }
        
        public static string _EditorString_JobTitleCalibrationSheet {
            get {
                return ResourceManager.GetString("_EditorString_JobTitleCalibrationSheet", resourceCulture);
            }
        }
        
        public static string _EditorString_JobValidationSettings {
            get {
                return ResourceManager.GetString("_EditorString_JobValidationSettings", resourceCulture);
            }
        }
        
        public static string _EditorString_JoiningAndLeavingDomainSettingRebootComment {
            get {
                return ResourceManager.GetString("_EditorString_JoiningAndLeavingDomainSettingRebootComment", resourceCulture);
            }
        }
        
        public static string _EditorString_JoiningAndLeavingDomainSettingWindowTitle {
            get {
                return ResourceManager.GetString("_EditorString_JoiningAndLeavingDomainSettingWindowTitle", resourceCulture);
            }
        }
        
        public static string _EditorString_JoiningDomainRebootWarning {
            get {
                return ResourceManager.GetString("_EditorString_JoiningDomainRebootWarning", resourceCulture);
            }
        }
    }
}
