namespace SolraNia {
    public partial class Language {
        
        public static string _EditorString_JoiningDomainSettingButtonLabel {
            get {
                return ResourceManager.GetString("_EditorString_JoiningDomainSettingButtonLabel", resourceCulture);
            }
        }
        
        public static string _EditorString_JoiningDomainSettingWindowTitle {
            get {
                return ResourceManager.GetString("_EditorString_JoiningDomainSettingWindowTitle", resourceCulture);
            }
        }
        
        public static string _EditorString_JoiningLeavingDomainRebootTitle {
            get {
                return ResourceManager.GetString("_EditorString_JoiningLeavingDomainRebootTitle", resourceCulture);
            }
        }
        
        public static string _EditorString_JpegQuality {
            get {
                return ResourceManager.GetString("_EditorString_JpegQuality", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinolorMaintenance {
            get {
                return ResourceManager.GetString("_EditorString_PrinolorMaintenance", resourceCulture);
            }
        }
        
        public static string _EditorString_KeycodeInstalledFeatures {
            get {
                return ResourceManager.GetString("_EditorString_KeycodeInstalledFeatures", resourceCulture);
            }
        }
        
        public static string _EditorString_KipTiers_ConfirmChanges {
            get {
                return ResourceManager.GetString("_EditorString_KipTiers_ConfirmChanges", resourceCulture);
            }
        }
        
        public static string _EditorString_KipTiers_SaveAndReboot {
            get {
                return ResourceManager.GetString("_EditorString_KipTiers_SaveAndReboot", resourceCulture);
            }
        }
        
        public static string _EditorString_KipTiers_SaveInfoText {
            get {
                return ResourceManager.GetString("_EditorString_KipTiers_SaveInfoText", resourceCulture);
            }
        }
        
        public static string _EditorString_LabOrCmykNeededToDisplayControls {
            get {
                return ResourceManager.GetString("_EditorString_LabOrCmykNeededToDisplayControls", resourceCulture);
            }
        }
        
        public static string _EditorString_Ldap {
            get {
                return ResourceManager.GetString("_EditorString_Ldap", resourceCulture);
            }
        }
        
        public static string _EditorString_LdapGroup {
            get {
                return ResourceManager.GetString("_EditorString_LdapGroup", resourceCulture);
            }
        }
        
        public static string _EditorString_LdapRoleMapping {
            get {
                return ResourceManager.GetString("_EditorString_LdapRoleMapping", resourceCulture);
            }
        }
        
        public static string _EditorString_LdapStatus {
            get {
                return ResourceManager.GetString("_EditorString_LdapStatus", resourceCulture);
            }
        }
        
        public static string _EditorString_LeavingDomainRebootWarning {
            get {
                return ResourceManager.GetString("_EditorString_LeavingDomainRebootWarning", resourceCulture);
            }
        }
        
        public static string _EditorString_LeavingDomainSettingButtonLabel {
            get {
                return ResourceManager.GetString("_EditorString_LeavingDomainSettingButtonLabel", resourceCulture);
            }
        }
        
        public static string _EditorString_LeavingDomainSettingWindowTitle {
            get {
                return ResourceManager.GetString("_EditorString_LeavingDomainSettingWindowTitle", resourceCulture);
            }
        }
        
        public static string _EditorString_LengthForCutMode {
            get {
                return ResourceManager.GetString("_EditorString_LengthForCutMode", resourceCulture);
            }
        }
        
        public static string _EditorString_License {
            get {
                return ResourceManager.GetString("_EditorString_License", resourceCulture);
            }
        }
        
        public static string _EditorString_Lightness {
            get {
                return ResourceManager.GetString("_EditorString_Lightness", resourceCulture);
            }
        }
        
        public static string _EditorString_LineOptions {
            get {
                return ResourceManager.GetString("_EditorString_LineOptions", resourceCulture);
            }
        }
        
        public static string _EditorString_LinkValues_Label {
            get {
                return ResourceManager.GetString("_EditorString_LinkValues_Label", resourceCulture);
            }
        }
        
        public static string _EditorString_LinkValues_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_LinkValues_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_LoadingFiles {
            get {
                return ResourceManager.GetString("_EditorString_LoadingFiles", resourceCulture);
            }
        }
        
        public static string _EditorString_LocalCardReader {
            get {
                return ResourceManager.GetString("_EditorString_LocalCardReader", resourceCulture);
            }
        }
        
        public static string _EditorString_LoginSettings {
            get {
                return ResourceManager.GetString("_EditorString_LoginSettings", resourceCulture);
            }
        }
        
        public static string _EditorString_LongEdgeRangeMaximum {
            get {
                return ResourceManager.GetString("_EditorString_LongEdgeRangeMaximum", resourceCulture);
            }
        }
        
        public static string _EditorString_LongEdgeRangeMinimum {
            get {
                return ResourceManager.GetString("_EditorString_LongEdgeRangeMinimum", resourceCulture);
            }
        }
        
        public static string _EditorString_Magenta {
            get {
                return ResourceManager.GetString("_EditorString_Magenta", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxDefaultNamingScheme {
            get {
                return ResourceManager.GetString("_EditorString_MailboxDefaultNamingScheme", resourceCulture);
            }
        }
        
        public static string _EditorString_Mailboxes {
            get {
                return ResourceManager.GetString("_EditorString_Mailboxes", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_AuthMode {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_AuthMode", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_DefaultScanTargetFolder {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_DefaultScanTargetFolder", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_DefaultScanTargetFolderSaveAndConnectFirst {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_DefaultScanTargetFolderSaveAndConnectFirst", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_EmailRecipientMode {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_EmailRecipientMode", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_MailboxName {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_MailboxName", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_NamingSchema {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_NamingSchema", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_NamingSchemaCounter {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_NamingSchemaCounter", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_Password {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_Password", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_PortNumber {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_PortNumber", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_RecipientEmailAddress {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_RecipientEmailAddress", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_RootFolder {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_RootFolder", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_SenderEmailAddress {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_SenderEmailAddress", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_Server {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_Server", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_Unc {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_Unc", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_Url {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_Url", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_UserName {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_UserName", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_UseSsl {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_UseSsl", resourceCulture);
            }
        }
        
        public static string _EditorString_MailboxSettings_UseUserEmailAsRecipient {
            get {
                return ResourceManager.GetString("_EditorString_MailboxSettings_UseUserEmailAsRecipient", resourceCulture);
            }
        }
        
        public static string _EditorString_Manual {
            get {
                return ResourceManager.GetString("_EditorString_Manual", resourceCulture);
            }
        }
        
        public static string _EditorString_ManualEntry {
            get {
                return ResourceManager.GetString("_EditorString_ManualEntry", resourceCulture);
            }
        }
        
        public static string _EditorString_ManualEntryMessage {
            get {
                return ResourceManager.GetString("_EditorString_ManualEntryMessage", resourceCulture);
            }
        }
        
        public static string _EditorString_Media {
            get {
                return ResourceManager.GetString("_EditorString_Media", resourceCulture);
            }
        }
        
        public static string _EditorString_MediaGroup {
            get {
                return ResourceManager.GetString("_EditorString_MediaGroup", resourceCulture);
            }
        }
        
        public static string _EditorString_MediaSize {
            get {
                return ResourceManager.GetString("_EditorString_MediaSize", resourceCulture);
            }
        }
        
        public static string _EditorString_MessageTextOptions {
            get {
                return ResourceManager.GetString("_EditorString_MessageTextOptions", resourceCulture);
            }
        }
        
        public static string _EditorString_Mifare1KCardBlockNumber_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_Mifare1KCardBlockNumber_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_Mifare1KCardEndByte_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_Mifare1KCardEndByte_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_Mifare1KCardMode {
            get {
                return ResourceManager.GetString("_EditorString_Mifare1KCardMode", resourceCulture);
            }
        }
        
        public static string _EditorString_Mifare1KCardModeBoth {
            get {
                return ResourceManager.GetString("_EditorString_Mifare1KCardModeBoth", resourceCulture);
            }
        }
        
        public static string _EditorString_Mifare1KCardModeKeyA {
            get {
                return ResourceManager.GetString("_EditorString_Mifare1KCardModeKeyA", resourceCulture);
            }
        }
        
        public static string _EditorString_Mifare1KCardModeKeyB {
            get {
                return ResourceManager.GetString("_EditorString_Mifare1KCardModeKeyB", resourceCulture);
            }
        }
        
        public static string _EditorString_Mifare1KCardSectorNumber_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_Mifare1KCardSectorNumber_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_Mifare1KCardStartByte_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_Mifare1KCardStartByte_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_Mifare1KCardTestScan {
            get {
                return ResourceManager.GetString("_EditorString_Mifare1KCardTestScan", resourceCulture);
            }
        }
        
        public static string _EditorString_Mifare1KCustomSettings {
            get {
                return ResourceManager.GetString("_EditorString_Mifare1KCustomSettings", resourceCulture);
            }
        }
        
        public static string _EditorString_Mifare1KDataDefinition {
            get {
                return ResourceManager.GetString("_EditorString_Mifare1KDataDefinition", resourceCulture);
            }
        }
        
        public static string _EditorString_Mifare1KKeyA {
            get {
                return ResourceManager.GetString("_EditorString_Mifare1KKeyA", resourceCulture);
            }
        }
        
        public static string _EditorString_Mifare1KKeyB {
            get {
                return ResourceManager.GetString("_EditorString_Mifare1KKeyB", resourceCulture);
            }
        }
        
        public static string _EditorString_Mifare1KKeys {
            get {
                return ResourceManager.GetString("_EditorString_Mifare1KKeys", resourceCulture);
            }
        }
        
        public static string _EditorString_Mifare1KTestScanResult_Tooltip {
            get {
                return ResourceManager.GetString("_EditorString_Mifare1KTestScanResult_Tooltip", resourceCulture);
            }
        }
        
        public static string _EditorString_MonoCopy {
            get {
                return ResourceManager.GetString("_EditorString_MonoCopy", resourceCulture);
            }
        }
        
        public static string _EditorString_MonoPrint {
            get {
                return ResourceManager.GetString("_EditorString_MonoPrint", resourceCulture);
            }
        }
        
        public static string _EditorString_MonoTiers {
            get {
                return ResourceManager.GetString("_EditorString_MonoTiers", resourceCulture);
            }
        }
        
        public static string _EditorString_MonoTiersSetting {
            get {
                return ResourceManager.GetString("_EditorString_MonoTiersSetting", resourceCulture);
            }
        }
        
        public static string _EditorString_MoveToPrinolorMailboxes {
            get {
                return ResourceManager.GetString("_EditorString_MoveToPrinolorMailboxes", resourceCulture);
            }
        }
        
        public static string _EditorString_MultipageOff {
            get {
                return ResourceManager.GetString("_EditorString_MultipageOff", resourceCulture);
            }
        }
        
        public static string _EditorString_MultipageOn {
            get {
                return ResourceManager.GetString("_EditorString_MultipageOn", resourceCulture);
            }
        }
        
        public static string _EditorString_Name {
            get {
                return ResourceManager.GetString("_EditorString_Name", resourceCulture);
            }
        }
        
        public static string _EditorString_NavigationWindow {
            get {
                return ResourceManager.GetString("_EditorString_NavigationWindow", resourceCulture);
            }
        }
        
        public static string _EditorString_Navigator {
            get {
                return ResourceManager.GetString("_EditorString_Navigator", resourceCulture);
            }
        }
        
        public static string _EditorString_Network {
            get {
                return ResourceManager.GetString("_EditorString_Network", resourceCulture);
            }
        }
        
        public static string _EditorString_NetworkConfiguration {
            get {
                return ResourceManager.GetString("_EditorString_NetworkConfiguration", resourceCulture);
            }
        }
        
        public static string _EditorString_NewMailbox {
            get {
                return ResourceManager.GetString("_EditorString_NewMailbox", resourceCulture);
            }
        }
        
        public static string _EditorString_NewMailboxName {
            get {
                return ResourceManager.GetString("_EditorString_NewMailboxName", resourceCulture);
            }
        }
        
        public static string _EditorString_NoContent {
            get {
                return ResourceManager.GetString("_EditorString_NoContent", resourceCulture);
            }
        }
        
        public static string _EditorString_NoMailboxSelected {
            get {
                return ResourceManager.GetString("_EditorString_NoMailboxSelected", resourceCulture);
            }
        }
        
        public static string _EditorString_NonUnitaryValue {
            get {
                return ResourceManager.GetString("_EditorString_NonUnitaryValue", resourceCulture);
            }
        }
        
        public static string _EditorString_NoScan {
            get {
                return ResourceManager.GetString("_EditorString_NoScan", resourceCulture);
            }
        }
        
        public static string _EditorString_NotifyPresetNotSaveable {
            get {
                return ResourceManager.GetString("_EditorString_NotifyPresetNotSaveable", resourceCulture);
            }
        }
        
        public static string _EditorString_Offset {
            get {
                return ResourceManager.GetString("_EditorString_Offset", resourceCulture);
            }
        }
        
        public static string _EditorString_Ok {
            get {
                return ResourceManager.GetString("_EditorString_Ok", resourceCulture);
            }
        }
        
        public static string _EditorString_OpenApiUnit0 {
            get {
                return ResourceManager.GetString("_EditorString_OpenApiUnit0", resourceCulture);
            }
        }
        
        public static string _EditorString_OpenApiUnit1 {
            get {
                return ResourceManager.GetString("_EditorString_OpenApiUnit1", resourceCulture);
            }
        }
        
        public static string _EditorString_OpenApiUnit2 {
            get {
                return ResourceManager.GetString("_EditorString_OpenApiUnit2", resourceCulture);
            }
        }
        
        public static string _EditorString_OpenApiUnit3 {
            get {
                return ResourceManager.GetString("_EditorString_OpenApiUnit3", resourceCulture);
            }
        }
        
        public static string _EditorString_OpenApiUnit4 {
            get {
                return ResourceManager.GetString("_EditorString_OpenApiUnit4", resourceCulture);
            }
        }
        
        public static string _EditorString_OpenApiUnit8 {
            get {
                return ResourceManager.GetString("_EditorString_OpenApiUnit8", resourceCulture);
            }
        }
        
        public static string _EditorString_OpenApiUnit9 {
            get {
                return ResourceManager.GetString("_EditorString_OpenApiUnit9", resourceCulture);
            }
        }
        
        public static string _EditorString_OpenApiUnitUnknown {
            get {
                return ResourceManager.GetString("_EditorString_OpenApiUnitUnknown", resourceCulture);
            }
        }
        
        public static string _EditorString_Options {
            get {
                return ResourceManager.GetString("_EditorString_Options", resourceCulture);
            }
        }
        
        public static string _EditorString_Orientation {
            get {
                return ResourceManager.GetString("_EditorString_Orientation", resourceCulture);
            }
        }
        
        public static string _EditorString_OriginalPageFormat {
            get {
                return ResourceManager.GetString("_EditorString_OriginalPageFormat", resourceCulture);
            }
        }
        
        public static string _EditorString_OtherSettings {
            get {
                return ResourceManager.GetString("_EditorString_OtherSettings", resourceCulture);
            }
        }
        
        public static string _EditorString_OutputOptions_AreaTitle {
            get {
                return ResourceManager.GetString("_EditorString_OutputOptions_AreaTitle", resourceCulture);
            }
        }
        
        public static string _EditorString_PageNumber {
            get {
                return ResourceManager.GetString("_EditorString_PageNumber", resourceCulture);
            }
        }
        
        public static string _EditorString_Pages {
            get {
                return ResourceManager.GetString("_EditorString_Pages", resourceCulture);
            }
        }
        
        public static string _EditorString_PageSize {
            get {
                return ResourceManager.GetString("_EditorString_PageSize", resourceCulture);
            }
        }
        
        public static string _EditorString_PageSizeCategory_Header {
            get {
                return ResourceManager.GetString("_EditorString_PageSizeCategory_Header", resourceCulture);
            }
        }
        
        public static string _EditorString_PageSizeGroup {
            get {
                return ResourceManager.GetString("_EditorString_PageSizeGroup", resourceCulture);
            }
        }
        
        public static string _EditorString_PageSizeGroup_Header {
            get {
                return ResourceManager.GetString("_EditorString_PageSizeGroup_Header", resourceCulture);
            }
        }
        
        public static string _EditorString_Paneling {
            get {
                return ResourceManager.GetString("_EditorString_Paneling", resourceCulture);
            }
        }
        
        public static string _EditorString_Panels {
            get {
                return ResourceManager.GetString("_EditorString_Panels", resourceCulture);
            }
        }
        
        public static string _EditorString_Password {
            get {
                return ResourceManager.GetString("_EditorString_Password", resourceCulture);
            }
        }
        
        public static string _EditorString_Password_Label {
            get {
                return ResourceManager.GetString("_EditorString_Password_Label", resourceCulture);
            }
        }
        
        public static string _EditorString_Paste {
            get {
                return ResourceManager.GetString("_EditorString_Paste", resourceCulture);
            }
        }
        
        public static string _EditorString_PasteSelectedItems {
            get {
                return ResourceManager.GetString("_EditorString_PasteSelectedItems", resourceCulture);
            }
        }
        
        public static string _EditorString_PendingJobs {
            get {
                return ResourceManager.GetString("_EditorString_PendingJobs", resourceCulture);
            }
        }
        
        public static string _EditorString_PermissionDenied {
            get {
                return ResourceManager.GetString("_EditorString_PermissionDenied", resourceCulture);
            }
        }
        
        public static string _EditorString_PhotoRasterMode {
            get {
                return ResourceManager.GetString("_EditorString_PhotoRasterMode", resourceCulture);
            }
        }
        
        public static string _EditorString_PickBlackPoint {
            get {
                return ResourceManager.GetString("_EditorString_PickBlackPoint", resourceCulture);
            }
        }
        
        public static string _EditorString_PickColorExchange {
            get {
                return ResourceManager.GetString("_EditorString_PickColorExchange", resourceCulture);
            }
        }
        
        public static string _EditorString_PickGrayCorrection {
            get {
                return ResourceManager.GetString("_EditorString_PickGrayCorrection", resourceCulture);
            }
        }
        
        public static string _EditorString_PickWhitePoint {
            get {
                return ResourceManager.GetString("_EditorString_PickWhitePoint", resourceCulture);
            }
        }
        
        public static string _EditorString_PIN_Header {
            get {
                return ResourceManager.GetString("_EditorString_PIN_Header", resourceCulture);
            }
        }
        
        public static string _EditorString_PIN_Label {
            get {
                return ResourceManager.GetString("_EditorString_PIN_Label", resourceCulture);
            }
        }
        
        public static string _EditorString_Placeholders {
            get {
                return ResourceManager.GetString("_EditorString_Placeholders", resourceCulture);
            }
        }
        
        public static string _EditorString_PlacementOptions {
            get {
                return ResourceManager.GetString("_EditorString_PlacementOptions", resourceCulture);
            }
        }
        
        public static string _EditorString_Position {
            get {
                return ResourceManager.GetString("_EditorString_Position", resourceCulture);
            }
        }
        
        public static string _EditorString_PowerDown {
            get {
                return ResourceManager.GetString("_EditorString_PowerDown", resourceCulture);
            }
        }
        
        public static string _EditorString_PowerSaveOptions {
            get {
                return ResourceManager.GetString("_EditorString_PowerSaveOptions", resourceCulture);
            }
        }
        
        public static string _EditorString_PowerUp {
            get {
                return ResourceManager.GetString("_EditorString_PowerUp", resourceCulture);
            }
        }
        
        public static string _EditorString_Preferences {
            get {
                return ResourceManager.GetString("_EditorString_Preferences", resourceCulture);
            }
        }
        
        public static string _EditorString_PresetNotSaveableSameContent {
            get {
                return ResourceManager.GetString("_EditorString_PresetNotSaveableSameContent", resourceCulture);
            }
        }
        
        public static string _EditorString_PresetNotSaveableSameTitle {
            get {
                return ResourceManager.GetString("_EditorString_PresetNotSaveableSameTitle", resourceCulture);
            }
        }
        
        public static string _EditorString_PresetSetup {
            get {
                return ResourceManager.GetString("_EditorString_PresetSetup", resourceCulture);
            }
        }
        
        public static string _EditorString_Preview {
            get {
                return ResourceManager.GetString("_EditorString_Preview", resourceCulture);
            }
        }
        
        public static string _EditorString_Preview_Could_Be_Different_Multiple {
            get {
                return ResourceManager.GetString("_EditorString_Preview_Could_Be_Different_Multiple", resourceCulture);
            }
        }
        
        public static string _EditorString_Preview_Could_Be_Different_Single {
            get {
                return ResourceManager.GetString("_EditorString_Preview_Could_Be_Different_Single", resourceCulture);
            }
        }
        
        public static string _EditorString_Print {
            get {
                return ResourceManager.GetString("_EditorString_Print", resourceCulture);
            }
        }
        
        public static string _EditorString_Printer {
            get {
                return ResourceManager.GetString("_EditorString_Printer", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterDensity {
            get {
                return ResourceManager.GetString("_EditorString_PrinterDensity", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterInformation {
            get {
                return ResourceManager.GetString("_EditorString_PrinterInformation", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterInstallDone {
            get {
                return ResourceManager.GetString("_EditorString_PrinterInstallDone", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterInstallError {
            get {
                return ResourceManager.GetString("_EditorString_PrinterInstallError", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterInstallInProgress {
            get {
                return ResourceManager.GetString("_EditorString_PrinterInstallInProgress", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ1 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ1", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ10 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ10", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ100 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ100", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ1000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ1000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ10000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ10000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ1000000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ1000000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ10000000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ10000000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ2 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ2", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ20 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ20", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ200 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ200", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ2000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ2000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ2000000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ2000000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ4 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ4", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ400 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ400", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ4000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ4000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ4000000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ4000000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ8 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ8", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ800 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ800", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ8000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ8000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusJ8000000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusJ8000000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU1 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU1", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU10 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU10", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU100 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU100", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU1000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU1000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU10000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU10000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU100000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU100000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU1000000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU1000000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU10000000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU10000000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU2 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU2", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU20 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU20", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU200 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU200", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU2000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU2000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU20000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU20000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU200000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU200000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU2000000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU2000000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU20000000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU20000000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU4 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU4", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU40 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU40", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU400 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU400", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU4000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU4000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU40000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU40000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU400000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU400000", resourceCulture);
            }
        }
        
        public static string _EditorString_PrinterStatusU4000000 {
            get {
                return ResourceManager.GetString("_EditorString_PrinterStatusU4000000", resourceCulture);
            }
        }
    }
}
