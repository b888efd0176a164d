#pragma warning disable 1591

namespace SolraNia {
    public partial class Language {
        
        public static string AccountingItem_DisplayName_Header {
            get {
                return ResourceManager.GetString("AccountingItem_DisplayName_Header", resourceCulture);
            }
        }
        
        public static string AccountingItem_DisplayName_Label {
            get {
                return ResourceManager.GetString("AccountingItem_DisplayName_Label", resourceCulture);
            }
        }
        
        public static string AccountIsDisabled {
            get {
                return ResourceManager.GetString("AccountIsDisabled", resourceCulture);
            }
        }
        
        public static string AnchorPage_BottomCenter_Name {
            get {
                return ResourceManager.GetString("AnchorPage_BottomCenter_Name", resourceCulture);
            }
        }
        
        public static string AnchorPage_BottomCenter_Tooltip {
            get {
                return ResourceManager.GetString("AnchorPage_BottomCenter_Tooltip", resourceCulture);
            }
        }
        
        public static string AnchorPage_BottomLeft_Name {
            get {
                return ResourceManager.GetString("AnchorPage_BottomLeft_Name", resourceCulture);
            }
        }
        
        public static string AnchorPage_BottomLeft_Tooltip {
            get {
                return ResourceManager.GetString("AnchorPage_BottomLeft_Tooltip", resourceCulture);
            }
        }
        
        public static string AnchorPage_BottomRight_Name {
            get {
                return ResourceManager.GetString("AnchorPage_BottomRight_Name", resourceCulture);
            }
        }
        
        public static string AnchorPage_BottomRight_Tooltip {
            get {
                return ResourceManager.GetString("AnchorPage_BottomRight_Tooltip", resourceCulture);
            }
        }
        
        public static string AnchorPage_Center_Name {
            get {
                return ResourceManager.GetString("AnchorPage_Center_Name", resourceCulture);
            }
        }
        
        public static string AnchorPage_Center_Tooltip {
            get {
                return ResourceManager.GetString("AnchorPage_Center_Tooltip", resourceCulture);
            }
        }
        
        public static string AnchorPage_CenterLeft_Name {
            get {
                return ResourceManager.GetString("AnchorPage_CenterLeft_Name", resourceCulture);
            }
        }
        
        public static string AnchorPage_CenterLeft_Tooltip {
            get {
                return ResourceManager.GetString("AnchorPage_CenterLeft_Tooltip", resourceCulture);
            }
        }
        
        public static string AnchorPage_CenterRight_Name {
            get {
                return ResourceManager.GetString("AnchorPage_CenterRight_Name", resourceCulture);
            }
        }
        
        public static string AnchorPage_CenterRight_Tooltip {
            get {
                return ResourceManager.GetString("AnchorPage_CenterRight_Tooltip", resourceCulture);
            }
        }
        
        public static string AnchorPage_TopCenter_Name {
            get {
                return ResourceManager.GetString("AnchorPage_TopCenter_Name", resourceCulture);
            }
        }
        
        public static string AnchorPage_TopCenter_Tooltip {
            get {
                return ResourceManager.GetString("AnchorPage_TopCenter_Tooltip", resourceCulture);
            }
        }
        
        public static string AnchorPage_TopLeft_Name {
            get {
                return ResourceManager.GetString("AnchorPage_TopLeft_Name", resourceCulture);
            }
        }
        
        public static string AnchorPage_TopLeft_Tooltip {
            get {
                return ResourceManager.GetString("AnchorPage_TopLeft_Tooltip", resourceCulture);
            }
        }
        
        public static string AnchorPage_TopRight_Name {
            get {
                return ResourceManager.GetString("AnchorPage_TopRight_Name", resourceCulture);
            }
        }
        
        public static string AnchorPage_TopRight_Tooltip {
            get {
                return ResourceManager.GetString("AnchorPage_TopRight_Tooltip", resourceCulture);
            }
        }
        
        public static string AnchorPage_Unknown_Name {
            get {
                return ResourceManager.GetString("AnchorPage_Unknown_Name", resourceCulture);
            }
        }
        
        public static string AnchorRoll_Automatic_Label {
            get {
                return ResourceManager.GetString("AnchorRoll_Automatic_Label", resourceCulture);
            }
        }
        
        public static string AnchorRoll_Automatic_Name {
            get {
                return ResourceManager.GetString("AnchorRoll_Automatic_Name", resourceCulture);
            }
        }
        
        public static string AnchorRoll_Automatic_Tooltip {
            get {
                return ResourceManager.GetString("AnchorRoll_Automatic_Tooltip", resourceCulture);
            }
        }
        
        public static string AnchorRoll_Center_Label {
            get {
                return ResourceManager.GetString("AnchorRoll_Center_Label", resourceCulture);
            }
        }
        
        public static string AnchorRoll_Center_Name {
            get {
                return ResourceManager.GetString("AnchorRoll_Center_Name", resourceCulture);
            }
        }
        
        public static string AnchorRoll_Left_Label {
            get {
                return ResourceManager.GetString("AnchorRoll_Left_Label", resourceCulture);
            }
        }
        
        public static string AnchorRoll_Left_Name {
            get {
                return ResourceManager.GetString("AnchorRoll_Left_Name", resourceCulture);
            }
        }
        
        public static string AnchorRoll_Right_Label {
            get {
                return ResourceManager.GetString("AnchorRoll_Right_Label", resourceCulture);
            }
        }
        
        public static string AnchorRoll_Right_Name {
            get {
                return ResourceManager.GetString("AnchorRoll_Right_Name", resourceCulture);
            }
        }
        
        public static string AnchorRoll_Unknown_Name {
            get {
                return ResourceManager.GetString("AnchorRoll_Unknown_Name", resourceCulture);
            }
        }
        
        public static string ApplicationMenu2010Item_Settings_Tooltip {
            get {
                return ResourceManager.GetString("ApplicationMenu2010Item_Settings_Tooltip", resourceCulture);
            }
        }
        
        public static string AskUserForStringMessageObject_RequestedString_Label {
            get {
                return ResourceManager.GetString("AskUserForStringMessageObject_RequestedString_Label", resourceCulture);
            }
        }
        
        public static string AskUserForStringMessageObject_RequestedString_Watermark {
            get {
                return ResourceManager.GetString("AskUserForStringMessageObject_RequestedString_Watermark", resourceCulture);
            }
        }

        public static string Authentication_LoginRequired_Label
        {
            get
            {
                return ResourceManager.GetString("Authentication_LoginRequired_Label", resourceCulture);
            }
        }

        public static string AutoRotation_FastPrint_Name
        {
            get
            {
                return ResourceManager.GetString("AutoRotation_FastPrint_Name", resourceCulture);
            }
        }

        public static string AutoRotation_OversizeOnly_Name
        {
            get
            {
                return ResourceManager.GetString("AutoRotation_OversizeOnly_Name", resourceCulture);
            }
        }

        public static string AutoRotation_PaperSaveClockWise_Name
        {
            get
            {
                return ResourceManager.GetString("AutoRotation_PaperSaveClockWise_Name", resourceCulture);
            }
        }

        public static string AutoRotation_PaperSaveCounterClockWise_Name
        {
            get
            {
                return ResourceManager.GetString("AutoRotation_PaperSaveCounterClockWise_Name", resourceCulture);
            }
        }
        
        public static string BlackWhitePointSetting_IsAdaptive_Label {
            get {
                return ResourceManager.GetString("BlackWhitePointSetting_IsAdaptive_Label", resourceCulture);
            }
        }
        
        public static string BlackWhitePointSetting_IsColorized_Label {
            get {
                return ResourceManager.GetString("BlackWhitePointSetting_IsColorized_Label", resourceCulture);
            }
        }

        public static string Button_Add_Label
        {
            get
            {
                return ResourceManager.GetString("Button_Add_Label", resourceCulture);
            }
        }

        public static string Button_AddDirectoryToJobCreator_Tooltip {
            get {
                return ResourceManager.GetString("Button_AddDirectoryToJobCreator_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_AddFiles_Tooltip {
            get {
                return ResourceManager.GetString("Button_AddFiles_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_AddFilesToJobCreator_Tooltip {
            get {
                return ResourceManager.GetString("Button_AddFilesToJobCreator_Tooltip", resourceCulture);
            }
        }

        public static string Button_Affirm_Label
        {
            get
            {
                return ResourceManager.GetString("Button_Affirm_Label", resourceCulture);
            }
        }
        
        public static string Button_AoiPages_Label {
            get {
                return ResourceManager.GetString("Button_AoiPages_Label", resourceCulture);
            }
        }
        
        public static string Button_AoiPages_Tooltip {
            get {
                return ResourceManager.GetString("Button_AoiPages_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_Apply_Label {
            get {
                return ResourceManager.GetString("Button_Apply_Label", resourceCulture);
            }
        }
        
        public static string Button_Back_Label {
            get {
                return ResourceManager.GetString("Button_Back_Label", resourceCulture);
            }
        }

        public static string Button_Cancel_Label
        {
            get
            {
                return ResourceManager.GetString("Button_Cancel_Label", resourceCulture);
            }
        }
        
        public static string Button_CancelJob_Tooltip {
            get {
                return ResourceManager.GetString("Button_CancelJob_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_Close_Label {
            get {
                return ResourceManager.GetString("Button_Close_Label", resourceCulture);
            }
        }
        
        public static string Button_ConfigureMediaQualityControl_Label {
            get {
                return ResourceManager.GetString("Button_ConfigureMediaQualityControl_Label", resourceCulture);
            }
        }
        
        public static string Button_ConfigureTimer_Label {
            get {
                return ResourceManager.GetString("Button_ConfigureTimer_Label", resourceCulture);
            }
        }
        
        public static string Button_Confirm_Label {
            get {
                return ResourceManager.GetString("Button_Confirm_Label", resourceCulture);
            }
        }
        
        public static string Button_Copy_Label {
            get {
                return ResourceManager.GetString("Button_Copy_Label", resourceCulture);
            }
        }
        
        public static string Button_Copy_Tooltip {
            get {
                return ResourceManager.GetString("Button_Copy_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_Create_Label {
            get {
                return ResourceManager.GetString("Button_Create_Label", resourceCulture);
            }
        }
        
        public static string Button_Delete_Label {
            get {
                return ResourceManager.GetString("Button_Delete_Label", resourceCulture);
            }
        }
        
        public static string Button_DeleteSelectedFilesFromJobCreator_Tooltip {
            get {
                return ResourceManager.GetString("Button_DeleteSelectedFilesFromJobCreator_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_Edit_Label {
            get {
                return ResourceManager.GetString("Button_Edit_Label", resourceCulture);
            }
        }
        
        public static string Button_EditJob_Tooltip {
            get {
                return ResourceManager.GetString("Button_EditJob_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_EditUnprinted_Label {
            get {
                return ResourceManager.GetString("Button_EditUnprinted_Label", resourceCulture);
            }
        }
        
        public static string Button_EditUnprinted_Tooltip {
            get {
                return ResourceManager.GetString("Button_EditUnprinted_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_Export_Label {
            get {
                return ResourceManager.GetString("Button_Export_Label", resourceCulture);
            }
        }
        
        public static string Button_Help_Label {
            get {
                return ResourceManager.GetString("Button_Help_Label", resourceCulture);
            }
        }
        
        public static string Button_IgnoreAll_Label {
            get {
                return ResourceManager.GetString("Button_IgnoreAll_Label", resourceCulture);
            }
        }
        
        public static string Button_Import_Label {
            get {
                return ResourceManager.GetString("Button_Import_Label", resourceCulture);
            }
        }
        
        public static string Button_Join_Label {
            get {
                return ResourceManager.GetString("Button_Join_Label", resourceCulture);
            }
        }
        
        public static string Button_Leave_Label {
            get {
                return ResourceManager.GetString("Button_Leave_Label", resourceCulture);
            }
        }
        
        public static string Button_LogIn_Label {
            get {
                return ResourceManager.GetString("Button_LogIn_Label", resourceCulture);
            }
        }
        
        public static string Button_LogOff_Label {
            get {
                return ResourceManager.GetString("Button_LogOff_Label", resourceCulture);
            }
        }
        
        public static string Button_LogOn_Label {
            get {
                return ResourceManager.GetString("Button_LogOn_Label", resourceCulture);
            }
        }
        
        public static string Button_LogOut_Label {
            get {
                return ResourceManager.GetString("Button_LogOut_Label", resourceCulture);
            }
        }
        
        public static string Button_MoveBottom_Label {
            get {
                return ResourceManager.GetString("Button_MoveBottom_Label", resourceCulture);
            }
        }
        
        public static string Button_MoveBottom_Tooltip {
            get {
                return ResourceManager.GetString("Button_MoveBottom_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_MoveDown_Label {
            get {
                return ResourceManager.GetString("Button_MoveDown_Label", resourceCulture);
            }
        }
        
        public static string Button_MoveDown_Tooltip {
            get {
                return ResourceManager.GetString("Button_MoveDown_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_MoveTop_Label {
            get {
                return ResourceManager.GetString("Button_MoveTop_Label", resourceCulture);
            }
        }
        
        public static string Button_MoveTop_Tooltip {
            get {
                return ResourceManager.GetString("Button_MoveTop_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_MoveUp_Label {
            get {
                return ResourceManager.GetString("Button_MoveUp_Label", resourceCulture);
            }
        }
        
        public static string Button_MoveUp_Tooltip {
            get {
                return ResourceManager.GetString("Button_MoveUp_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_Negate_Label {
            get {
                return ResourceManager.GetString("Button_Negate_Label", resourceCulture);
            }
        }
        
        public static string Button_Next_Label {
            get {
                return ResourceManager.GetString("Button_Next_Label", resourceCulture);
            }
        }
        
        public static string Button_Off_Label {
            get {
                return ResourceManager.GetString("Button_Off_Label", resourceCulture);
            }
        }
        
        public static string Button_On_Label {
            get {
                return ResourceManager.GetString("Button_On_Label", resourceCulture);
            }
        }
        
        public static string Button_Open_Label {
            get {
                return ResourceManager.GetString("Button_Open_Label", resourceCulture);
            }
        }
        
        public static string Button_Overwrite_Label {
            get {
                return ResourceManager.GetString("Button_Overwrite_Label", resourceCulture);
            }
        }
        
        public static string Button_PauseJob_Label {
            get {
                return ResourceManager.GetString("Button_PauseJob_Label", resourceCulture);
            }
        }
        
        public static string Button_PauseJob_Tooltip {
            get {
                return ResourceManager.GetString("Button_PauseJob_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_PauseQueue_Label {
            get {
                return ResourceManager.GetString("Button_PauseQueue_Label", resourceCulture);
            }
        }
        
        public static string Button_PauseResumeJobs_Tooltip {
            get {
                return ResourceManager.GetString("Button_PauseResumeJobs_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_Print_Label {
            get {
                return ResourceManager.GetString("Button_Print_Label", resourceCulture);
            }
        }
        
        public static string Button_Print_Tooltip {
            get {
                return ResourceManager.GetString("Button_Print_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_Remove_Label {
            get {
                return ResourceManager.GetString("Button_Remove_Label", resourceCulture);
            }
        }
        
        public static string Button_RemoveFiles_Tooltip {
            get {
                return ResourceManager.GetString("Button_RemoveFiles_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_RemoveJob_Tooltip {
            get {
                return ResourceManager.GetString("Button_RemoveJob_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_RemoveSelectedFilesFromJobCreator_Tooltip {
            get {
                return ResourceManager.GetString("Button_RemoveSelectedFilesFromJobCreator_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_Rename_Label {
            get {
                return ResourceManager.GetString("Button_Rename_Label", resourceCulture);
            }
        }
        
        public static string Button_Rename_Tooltip {
            get {
                return ResourceManager.GetString("Button_Rename_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_ReopenJob_Label {
            get {
                return ResourceManager.GetString("Button_ReopenJob_Label", resourceCulture);
            }
        }
        
        public static string Button_ReopenJob_Tooltip {
            get {
                return ResourceManager.GetString("Button_ReopenJob_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_ReprintJob_Tooltip {
            get {
                return ResourceManager.GetString("Button_ReprintJob_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_Reset_Label {
            get {
                return ResourceManager.GetString("Button_Reset_Label", resourceCulture);
            }
        }
        
        public static string Button_ResetAoi_Label {
            get {
                return ResourceManager.GetString("Button_ResetAoi_Label", resourceCulture);
            }
        }
        
        public static string Button_ResetAoi_Tooltip {
            get {
                return ResourceManager.GetString("Button_ResetAoi_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_ResetFilePathFromJobCreator_Content {
            get {
                return ResourceManager.GetString("Button_ResetFilePathFromJobCreator_Content", resourceCulture);
            }
        }
        
        public static string Button_ResetFilePathFromJobCreator_Tooltip {
            get {
                return ResourceManager.GetString("Button_ResetFilePathFromJobCreator_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_ResetJob_Tooltip {
            get {
                return ResourceManager.GetString("Button_ResetJob_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_ResumeJob_Label {
            get {
                return ResourceManager.GetString("Button_ResumeJob_Label", resourceCulture);
            }
        }
        
        public static string Button_ResumeJob_Tooltip {
            get {
                return ResourceManager.GetString("Button_ResumeJob_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_ResumeQueue_Label {
            get {
                return ResourceManager.GetString("Button_ResumeQueue_Label", resourceCulture);
            }
        }
        
        public static string Button_ReverseOrder_Label {
            get {
                return ResourceManager.GetString("Button_ReverseOrder_Label", resourceCulture);
            }
        }
        
        public static string Button_ReverseOrder_Tooltip {
            get {
                return ResourceManager.GetString("Button_ReverseOrder_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_Save_Label {
            get {
                return ResourceManager.GetString("Button_Save_Label", resourceCulture);
            }
        }
        
        public static string Button_SaveTemplate_Tooltip {
            get {
                return ResourceManager.GetString("Button_SaveTemplate_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_Scan_Label {
            get {
                return ResourceManager.GetString("Button_Scan_Label", resourceCulture);
            }
        }
        
        public static string Button_Scan_Tooltip {
            get {
                return ResourceManager.GetString("Button_Scan_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_Select_Label {
            get {
                return ResourceManager.GetString("Button_Select_Label", resourceCulture);
            }
        }
        
        public static string Button_SelectAll_Label {
            get {
                return ResourceManager.GetString("Button_SelectAll_Label", resourceCulture);
            }
        }
        
        public static string Button_SelectInvert_Label {
            get {
                return ResourceManager.GetString("Button_SelectInvert_Label", resourceCulture);
            }
        }
        
        public static string Button_SelectNone_Label {
            get {
                return ResourceManager.GetString("Button_SelectNone_Label", resourceCulture);
            }
        }
        
        public static string Button_ShowAoi_Tooltip {
            get {
                return ResourceManager.GetString("Button_ShowAoi_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_Start_Label {
            get {
                return ResourceManager.GetString("Button_Start_Label", resourceCulture);
            }
        }
        
        public static string Button_Stop_Label {
            get {
                return ResourceManager.GetString("Button_Stop_Label", resourceCulture);
            }
        }
        
        public static string Button_Store_Label {
            get {
                return ResourceManager.GetString("Button_Store_Label", resourceCulture);
            }
        }
        
        public static string Button_Store_Tooltip {
            get {
                return ResourceManager.GetString("Button_Store_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_Submit_Label {
            get {
                return ResourceManager.GetString("Button_Submit_Label", resourceCulture);
            }
        }
        
        public static string Button_Submit_Tooltip {
            get {
                return ResourceManager.GetString("Button_Submit_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_SubmitJob_Tooltip {
            get {
                return ResourceManager.GetString("Button_SubmitJob_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_SubmitPaused_Label {
            get {
                return ResourceManager.GetString("Button_SubmitPaused_Label", resourceCulture);
            }
        }
        
        public static string Button_SubmitPaused_Tooltip {
            get {
                return ResourceManager.GetString("Button_SubmitPaused_Tooltip", resourceCulture);
            }
        }
        
        public static string Button_SubmitUnprinted_Label {
            get {
                return ResourceManager.GetString("Button_SubmitUnprinted_Label", resourceCulture);
            }
        }
        
        public static string Button_SubmitUnprinted_Tooltip {
            get {
                return ResourceManager.GetString("Button_SubmitUnprinted_Tooltip", resourceCulture);
            }
        }

        public static string CardReaderProvider_IsPolling_Header
        {
            get
            {
                return ResourceManager.GetString("CardReaderProvider_IsPolling_Header", resourceCulture);
            }
        }

        public static string CardReaderProvider_IsPolling_Label
        {
            get
            {
                return ResourceManager.GetString("CardReaderProvider_IsPolling_Label", resourceCulture);
            }
        }
        
        public static string CardReaderSettingViewModel_LocalCardReaderName_Label {
            get {
                return ResourceManager.GetString("CardReaderSettingViewModel_LocalCardReaderName_Label", resourceCulture);
            }
        }
        
        public static string CardReaderSettingViewModel_LocalCardReaderName_Tooltip {
            get {
                return ResourceManager.GetString("CardReaderSettingViewModel_LocalCardReaderName_Tooltip", resourceCulture);
            }
        }
        
        public static string CardReaderSettingViewModel_LocalCardType_Label {
            get {
                return ResourceManager.GetString("CardReaderSettingViewModel_LocalCardType_Label", resourceCulture);
            }
        }
        
        public static string CardReaderSettingViewModel_LocalCardType_Tooltip {
            get {
                return ResourceManager.GetString("CardReaderSettingViewModel_LocalCardType_Tooltip", resourceCulture);
            }
        }
        
        public static string CardReaderSettingViewModel_UseLocalCardType_Label {
            get {
                return ResourceManager.GetString("CardReaderSettingViewModel_UseLocalCardType_Label", resourceCulture);
            }
        }
        
        public static string CardReaderSettingViewModel_UseLocalCardType_Tooltip {
            get {
                return ResourceManager.GetString("CardReaderSettingViewModel_UseLocalCardType_Tooltip", resourceCulture);
            }
        }
        
        public static string CartridgeErrors_Empty_Name {
            get {
                return ResourceManager.GetString("CartridgeErrors_Empty_Name", resourceCulture);
            }
        }
        
        public static string CartridgeErrors_Failure_Name {
            get {
                return ResourceManager.GetString("CartridgeErrors_Failure_Name", resourceCulture);
            }
        }
        
        public static string CartridgeErrors_Full_Name {
            get {
                return ResourceManager.GetString("CartridgeErrors_Full_Name", resourceCulture);
            }
        }
        
        public static string CartridgeErrors_Incorrect_Name {
            get {
                return ResourceManager.GetString("CartridgeErrors_Incorrect_Name", resourceCulture);
            }
        }
        
        public static string CartridgeErrors_Missing_Name {
            get {
                return ResourceManager.GetString("CartridgeErrors_Missing_Name", resourceCulture);
            }
        }
        
        public static string CartridgeErrors_Unknown_Name {
            get {
                return ResourceManager.GetString("CartridgeErrors_Unknown_Name", resourceCulture);
            }
        }
        
        public static string CartridgeWarnings_InfoMissing_Name {
            get {
                return ResourceManager.GetString("CartridgeWarnings_InfoMissing_Name", resourceCulture);
            }
        }
        
        public static string CartridgeWarnings_Low_Name {
            get {
                return ResourceManager.GetString("CartridgeWarnings_Low_Name", resourceCulture);
            }
        }
        
        public static string CartridgeWarnings_NearlyEmpty_Name {
            get {
                return ResourceManager.GetString("CartridgeWarnings_NearlyEmpty_Name", resourceCulture);
            }
        }
        
        public static string CartridgeWarnings_NearlyFull_Name {
            get {
                return ResourceManager.GetString("CartridgeWarnings_NearlyFull_Name", resourceCulture);
            }
        }
        
        public static string CartridgeWarnings_Unknown_Name {
            get {
                return ResourceManager.GetString("CartridgeWarnings_Unknown_Name", resourceCulture);
            }
        }
        
        public static string ClientConnectionSettingReadOnly_AuthenticationMode_Label {
            get {
                return ResourceManager.GetString("ClientConnectionSettingReadOnly_AuthenticationMode_Label", resourceCulture);
            }
        }
        
        public static string ClientConnectionSettingReadOnly_AutomaticLogOn_Label {
            get {
                return ResourceManager.GetString("ClientConnectionSettingReadOnly_AutomaticLogOn_Label", resourceCulture);
            }
        }
        
        public static string ClientConnectionSettingReadOnly_AutomaticReconnect_Label {
            get {
                return ResourceManager.GetString("ClientConnectionSettingReadOnly_AutomaticReconnect_Label", resourceCulture);
            }
        }
        
        public static string ClientConnectionSettingReadOnly_ServerHost_Label {
            get {
                return ResourceManager.GetString("ClientConnectionSettingReadOnly_ServerHost_Label", resourceCulture);
            }
        }
        
        public static string ClientConnectionSettingReadOnly_ServerPort_Label {
            get {
                return ResourceManager.GetString("ClientConnectionSettingReadOnly_ServerPort_Label", resourceCulture);
            }
        }
        
        public static string ClientConnectionSettingReadOnly_UseSecuredConnection_Label {
            get {
                return ResourceManager.GetString("ClientConnectionSettingReadOnly_UseSecuredConnection_Label", resourceCulture);
            }
        }
        
        public static string ClonedMedia_DisplayName_Text {
            get {
                return ResourceManager.GetString("ClonedMedia_DisplayName_Text", resourceCulture);
            }
        }
        
        public static string ClusterMode_Balanced_Name {
            get {
                return ResourceManager.GetString("ClusterMode_Balanced_Name", resourceCulture);
            }
        }
        
        public static string ClusterMode_Smooth_Name {
            get {
                return ResourceManager.GetString("ClusterMode_Smooth_Name", resourceCulture);
            }
        }
        
        public static string ClusterMode_Tones_Name {
            get {
                return ResourceManager.GetString("ClusterMode_Tones_Name", resourceCulture);
            }
        }
        
        public static string CollateMode_Collate_Label {
            get {
                return ResourceManager.GetString("CollateMode_Collate_Label", resourceCulture);
            }
        }
        
        public static string CollateMode_Collate_Name {
            get {
                return ResourceManager.GetString("CollateMode_Collate_Name", resourceCulture);
            }
        }
        
        public static string CollateMode_Grouping_Label {
            get {
                return ResourceManager.GetString("CollateMode_Grouping_Label", resourceCulture);
            }
        }
        
        public static string CollateMode_Grouping_Name {
            get {
                return ResourceManager.GetString("CollateMode_Grouping_Name", resourceCulture);
            }
        }
        
        public static string CollateMode_ReverseCollate_Label {
            get {
                return ResourceManager.GetString("CollateMode_ReverseCollate_Label", resourceCulture);
            }
        }
        
        public static string CollateMode_ReverseCollate_Name {
            get {
                return ResourceManager.GetString("CollateMode_ReverseCollate_Name", resourceCulture);
            }
        }
        
        public static string CollateMode_Unknown_Name {
            get {
                return ResourceManager.GetString("CollateMode_Unknown_Name", resourceCulture);
            }
        }
        
        public static string CollatingOrders_Ascending_Name {
            get {
                return ResourceManager.GetString("CollatingOrders_Ascending_Name", resourceCulture);
            }
        }
        
        public static string CollatingOrders_Descending_Name {
            get {
                return ResourceManager.GetString("CollatingOrders_Descending_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_Black_Name {
            get {
                return ResourceManager.GetString("ColorantColor_Black_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_Blue_Name {
            get {
                return ResourceManager.GetString("ColorantColor_Blue_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_Cyan_Name {
            get {
                return ResourceManager.GetString("ColorantColor_Cyan_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_DarkGrey_Name {
            get {
                return ResourceManager.GetString("ColorantColor_DarkGrey_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_Green_Name {
            get {
                return ResourceManager.GetString("ColorantColor_Green_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_Grey_Name {
            get {
                return ResourceManager.GetString("ColorantColor_Grey_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_GreyLightBlack_Name {
            get {
                return ResourceManager.GetString("ColorantColor_GreyLightBlack_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_LightCyan_Name {
            get {
                return ResourceManager.GetString("ColorantColor_LightCyan_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_LighterCyan_Name {
            get {
                return ResourceManager.GetString("ColorantColor_LighterCyan_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_LighterMagenta_Name {
            get {
                return ResourceManager.GetString("ColorantColor_LighterMagenta_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_LightGrey_Name {
            get {
                return ResourceManager.GetString("ColorantColor_LightGrey_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_LightMagenta_Name {
            get {
                return ResourceManager.GetString("ColorantColor_LightMagenta_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_LightOrange_Name {
            get {
                return ResourceManager.GetString("ColorantColor_LightOrange_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_LightYellow_Name {
            get {
                return ResourceManager.GetString("ColorantColor_LightYellow_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_Magenta_Name {
            get {
                return ResourceManager.GetString("ColorantColor_Magenta_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_MatteBlack_Name {
            get {
                return ResourceManager.GetString("ColorantColor_MatteBlack_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_Orange_Name {
            get {
                return ResourceManager.GetString("ColorantColor_Orange_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_PhotoBlack_Name {
            get {
                return ResourceManager.GetString("ColorantColor_PhotoBlack_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_Red_Name {
            get {
                return ResourceManager.GetString("ColorantColor_Red_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_Undefined_Name {
            get {
                return ResourceManager.GetString("ColorantColor_Undefined_Name", resourceCulture);
            }
        }
        
        public static string ColorantColor_Violet_Name {
            get {
                return ResourceManager.GetString("ColorantColor_Violet_Name", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
