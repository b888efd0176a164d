namespace SolraNia {
    public partial class Language {

        public static string PrinterActivities_NestingPlots_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_NestingPlots_Name", resourceCulture);
            }
        }

        public static string PrinterActivities_NozzleCheck_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_NozzleCheck_Name", resourceCulture);
            }
        }

        public static string PrinterActivities_Parsing_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_Parsing_Name", resourceCulture);
            }
        }

        public static string PrinterActivities_Paused_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_Paused_Name", resourceCulture);
            }
        }

        public static string PrinterActivities_Printing_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_Printing_Name", resourceCulture);
            }
        }

        public static string PrinterActivities_Queueing_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_Queueing_Name", resourceCulture);
            }
        }

        public static string PrinterActivities_Receiving_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_Receiving_Name", resourceCulture);
            }
        }

        public static string PrinterActivities_ReplacingPrintKit_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_ReplacingPrintKit_Name", resourceCulture);
            }
        }

        public static string PrinterActivities_ServiceMode_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_ServiceMode_Name", resourceCulture);
            }
        }

        public static string PrinterActivities_Sleeping_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_Sleeping_Name", resourceCulture);
            }
        }

        public static string PrinterActivities_TemperatureChanging_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_TemperatureChanging_Name", resourceCulture);
            }
        }

        public static string PrinterActivities_Testing_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_Testing_Name", resourceCulture);
            }
        }

        public static string PrinterActivities_Unknown_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_Unknown_Name", resourceCulture);
            }
        }

        public static string PrinterActivities_UnloadingMedia_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_UnloadingMedia_Name", resourceCulture);
            }
        }

        public static string PrinterActivities_WaitingForMedia_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_WaitingForMedia_Name", resourceCulture);
            }
        }

        public static string PrinterActivities_WaitingOperator_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_WaitingOperator_Name", resourceCulture);
            }
        }

        public static string PrinterActivities_WarmingUp_Name {
            get {
                return ResourceManager.GetString("PrinterActivities_WarmingUp_Name", resourceCulture);
            }
        }

        public static string PrinterDescription_DisplayName_Label {
            get {
                return ResourceManager.GetString("PrinterDescription_DisplayName_Label", resourceCulture);
            }
        }

        public static string PrinterDescription_Vendor_Label {
            get {
                return ResourceManager.GetString("PrinterDescription_Vendor_Label", resourceCulture);
            }
        }

        public static string PrinterErrors_BypassDeckError_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_BypassDeckError_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_ColorantCartridgeMissing_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_ColorantCartridgeMissing_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_ColorEmpty_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_ColorEmpty_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_CounterMismatch_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_CounterMismatch_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_DoorOpen_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_DoorOpen_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_FinishingDevice_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_FinishingDevice_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_FolderNotAccessible_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_FolderNotAccessible_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_MaintenanceRequired_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_MaintenanceRequired_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_Miscellaneous_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_Miscellaneous_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_OutputFull_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_OutputFull_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_PaperEmpty_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_PaperEmpty_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_PaperJam_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_PaperJam_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_PrinterIsOffline_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_PrinterIsOffline_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_StackerNotAccessible_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_StackerNotAccessible_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_Unkown_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_Unkown_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_WasteCartridgeMissing_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_WasteCartridgeMissing_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_WasteFull_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_WasteFull_Name", resourceCulture);
            }
        }

        public static string PrinterErrors_WebCleanerEmpty_Name {
            get {
                return ResourceManager.GetString("PrinterErrors_WebCleanerEmpty_Name", resourceCulture);
            }
        }

        public static string PrinterInfo_Connections_Label {
            get {
                return ResourceManager.GetString("PrinterInfo_Connections_Label", resourceCulture);
            }
        }

        public static string PrinterInfoTemplate_Id_Label {
            get {
                return ResourceManager.GetString("PrinterInfoTemplate_Id_Label", resourceCulture);
            }
        }

        public static string PrinterStateBidi_Errors_Label {
            get {
                return ResourceManager.GetString("PrinterStateBidi_Errors_Label", resourceCulture);
            }
        }

        public static string PrinterStateBidi_Warnings_Label {
            get {
                return ResourceManager.GetString("PrinterStateBidi_Warnings_Label", resourceCulture);
            }
        }

        public static string PrinterStateInfo_HasFolderInstalled_Label {
            get {
                return ResourceManager.GetString("PrinterStateInfo_HasFolderInstalled_Label", resourceCulture);
            }
        }

        public static string PrinterWarnings_ColorLow_Name {
            get {
                return ResourceManager.GetString("PrinterWarnings_ColorLow_Name", resourceCulture);
            }
        }

        public static string PrinterWarnings_ColorNearlyEmpty_Name {
            get {
                return ResourceManager.GetString("PrinterWarnings_ColorNearlyEmpty_Name", resourceCulture);
            }
        }

        public static string PrinterWarnings_FinishingDevice_Name {
            get {
                return ResourceManager.GetString("PrinterWarnings_FinishingDevice_Name", resourceCulture);
            }
        }

        public static string PrinterWarnings_InfoMissing_Name {
            get {
                return ResourceManager.GetString("PrinterWarnings_InfoMissing_Name", resourceCulture);
            }
        }

        public static string PrinterWarnings_LowBusSpeed_Name {
            get {
                return ResourceManager.GetString("PrinterWarnings_LowBusSpeed_Name", resourceCulture);
            }
        }

        public static string PrinterWarnings_MaintenanceNeededSoon_Name {
            get {
                return ResourceManager.GetString("PrinterWarnings_MaintenanceNeededSoon_Name", resourceCulture);
            }
        }

        public static string PrinterWarnings_Miscellaneous_Name {
            get {
                return ResourceManager.GetString("PrinterWarnings_Miscellaneous_Name", resourceCulture);
            }
        }

        public static string PrinterWarnings_PaperLow_Name {
            get {
                return ResourceManager.GetString("PrinterWarnings_PaperLow_Name", resourceCulture);
            }
        }

        public static string PrinterWarnings_PaperNearlyEmpty_Name {
            get {
                return ResourceManager.GetString("PrinterWarnings_PaperNearlyEmpty_Name", resourceCulture);
            }
        }

        public static string PrinterWarnings_PrintHead_Name {
            get {
                return ResourceManager.GetString("PrinterWarnings_PrintHead_Name", resourceCulture);
            }
        }

        public static string PrinterWarnings_PrintIsSuspended_Name {
            get {
                return ResourceManager.GetString("PrinterWarnings_PrintIsSuspended_Name", resourceCulture);
            }
        }

        public static string PrinterWarnings_Unexpected_Name {
            get {
                return ResourceManager.GetString("PrinterWarnings_Unexpected_Name", resourceCulture);
            }
        }

        public static string PrinterWarnings_Unknown_Name {
            get {
                return ResourceManager.GetString("PrinterWarnings_Unknown_Name", resourceCulture);
            }
        }

        public static string PrinterWarnings_WasteNearlyFull_Name {
            get {
                return ResourceManager.GetString("PrinterWarnings_WasteNearlyFull_Name", resourceCulture);
            }
        }

        public static string PrinterWarnings_WebCleanerNearlyEmpty_Name {
            get {
                return ResourceManager.GetString("PrinterWarnings_WebCleanerNearlyEmpty_Name", resourceCulture);
            }
        }

        public static string PrinterWarnings_WrongMediumType_Name {
            get {
                return ResourceManager.GetString("PrinterWarnings_WrongMediumType_Name", resourceCulture);
            }
        }

        public static string PrintModeCmykProcessing_CmykLimit_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeCmykProcessing_CmykLimit_Tooltip", resourceCulture);
            }
        }

        public static string PrintModeColorManagement_CompensateGrey_Label {
            get {
                return ResourceManager.GetString("PrintModeColorManagement_CompensateGrey_Label", resourceCulture);
            }
        }

        public static string PrintModeColorManagement_CompensateGrey_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeColorManagement_CompensateGrey_Tooltip", resourceCulture);
            }
        }

        public static string PrintModeColorManagement_FindDarkestBlack_Label {
            get {
                return ResourceManager.GetString("PrintModeColorManagement_FindDarkestBlack_Label", resourceCulture);
            }
        }

        public static string PrintModeColorManagement_FindDarkestBlack_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeColorManagement_FindDarkestBlack_Tooltip", resourceCulture);
            }
        }

        public static string PrintModeColorManagement_KeepBlack_Label {
            get {
                return ResourceManager.GetString("PrintModeColorManagement_KeepBlack_Label", resourceCulture);
            }
        }

        public static string PrintModeColorManagement_KeepBlack_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeColorManagement_KeepBlack_Tooltip", resourceCulture);
            }
        }

        public static string PrintModeColorManagement_RenderDpi_Label {
            get {
                return ResourceManager.GetString("PrintModeColorManagement_RenderDpi_Label", resourceCulture);
            }
        }

        public static string PrintModeColorManagement_RenderDpi_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeColorManagement_RenderDpi_Tooltip", resourceCulture);
            }
        }

        public static string PrintModeDithering_ClusterOnRaster_Label {
            get {
                return ResourceManager.GetString("PrintModeDithering_ClusterOnRaster_Label", resourceCulture);
            }
        }

        public static string PrintModeDithering_ClusterOnRaster_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeDithering_ClusterOnRaster_Tooltip", resourceCulture);
            }
        }

        public static string PrintModeDithering_Gamma_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeDithering_Gamma_Tooltip", resourceCulture);
            }
        }

        public static string PrintModeDithering_InkMax_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeDithering_InkMax_Tooltip", resourceCulture);
            }
        }

        public static string PrintModeDithering_Lpi_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeDithering_Lpi_Tooltip", resourceCulture);
            }
        }

        public static string PrintModeDithering_NumberOfMicroClusters_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeDithering_NumberOfMicroClusters_Tooltip", resourceCulture);
            }
        }

        public static string PrintModeDithering_Pattern_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeDithering_Pattern_Tooltip", resourceCulture);
            }
        }

        public static string PrintModeDithering_RainbowAngle_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeDithering_RainbowAngle_Tooltip", resourceCulture);
            }
        }

        public static string PrintModeOverlapping_Method_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeOverlapping_Method_Tooltip", resourceCulture);
            }
        }

        public static string PrintModeOverlapping_UseOnlyBlackAtLineBorder_Label {
            get {
                return ResourceManager.GetString("PrintModeOverlapping_UseOnlyBlackAtLineBorder_Label", resourceCulture);
            }
        }

        public static string PrintModeOverlapping_UseOnlyBlackAtLineBorder_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeOverlapping_UseOnlyBlackAtLineBorder_Tooltip", resourceCulture);
            }
        }

        public static string PrintModeTag_GraphicDraft_Name {
            get {
                return ResourceManager.GetString("PrintModeTag_GraphicDraft_Name", resourceCulture);
            }
        }

        public static string PrintModeTag_GraphicNormal_Name {
            get {
                return ResourceManager.GetString("PrintModeTag_GraphicNormal_Name", resourceCulture);
            }
        }

        public static string PrintModeTag_GraphicQuality_Name {
            get {
                return ResourceManager.GetString("PrintModeTag_GraphicQuality_Name", resourceCulture);
            }
        }

        public static string PrintModeTag_GraphicTech_Name {
            get {
                return ResourceManager.GetString("PrintModeTag_GraphicTech_Name", resourceCulture);
            }
        }

        public static string PrintModeTag_Lineart_Name {
            get {
                return ResourceManager.GetString("PrintModeTag_Lineart_Name", resourceCulture);
            }
        }

        public static string PrintModeTag_LineDraft_Name {
            get {
                return ResourceManager.GetString("PrintModeTag_LineDraft_Name", resourceCulture);
            }
        }

        public static string PrintModeTag_LineNormal_Name {
            get {
                return ResourceManager.GetString("PrintModeTag_LineNormal_Name", resourceCulture);
            }
        }

        public static string PrintModeTag_LineTech_Name {
            get {
                return ResourceManager.GetString("PrintModeTag_LineTech_Name", resourceCulture);
            }
        }

        public static string PrintModeTag_PhotoDraft_Name {
            get {
                return ResourceManager.GetString("PrintModeTag_PhotoDraft_Name", resourceCulture);
            }
        }

        public static string PrintModeTag_PhotoNormal_Name {
            get {
                return ResourceManager.GetString("PrintModeTag_PhotoNormal_Name", resourceCulture);
            }
        }

        public static string PrintModeTag_PhotoQuality_Name {
            get {
                return ResourceManager.GetString("PrintModeTag_PhotoQuality_Name", resourceCulture);
            }
        }

        public static string PrintModeVersion_CmykProcessing_Header {
            get {
                return ResourceManager.GetString("PrintModeVersion_CmykProcessing_Header", resourceCulture);
            }
        }

        public static string PrintModeVersion_ColorManagementParameter_Header {
            get {
                return ResourceManager.GetString("PrintModeVersion_ColorManagementParameter_Header", resourceCulture);
            }
        }

        public static string PrintModeVersion_ColorSeparation_Header {
            get {
                return ResourceManager.GetString("PrintModeVersion_ColorSeparation_Header", resourceCulture);
            }
        }

        public static string PrintModeVersion_Dithering_Header {
            get {
                return ResourceManager.GetString("PrintModeVersion_Dithering_Header", resourceCulture);
            }
        }

        public static string PrintModeVersion_ImageEnhancement_Header {
            get {
                return ResourceManager.GetString("PrintModeVersion_ImageEnhancement_Header", resourceCulture);
            }
        }

        public static string PrintModeVersion_ImageEnhancement_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeVersion_ImageEnhancement_Tooltip", resourceCulture);
            }
        }

        public static string PrintModeVersion_Overlap_Header {
            get {
                return ResourceManager.GetString("PrintModeVersion_Overlap_Header", resourceCulture);
            }
        }

        public static string PrintModeVersion_Overlap_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeVersion_Overlap_Tooltip", resourceCulture);
            }
        }

        public static string PrintModeVersion_RenderDpi_Header {
            get {
                return ResourceManager.GetString("PrintModeVersion_RenderDpi_Header", resourceCulture);
            }
        }

        public static string PrintModeVersion_RenderDpi_Tooltip {
            get {
                return ResourceManager.GetString("PrintModeVersion_RenderDpi_Tooltip", resourceCulture);
            }
        }

        public static string PrintQuality_ColorSpace_Header {
            get {
                return ResourceManager.GetString("PrintQuality_ColorSpace_Header", resourceCulture);
            }
        }

        public static string PrintQuality_ColorSpace_Label {
            get {
                return ResourceManager.GetString("PrintQuality_ColorSpace_Label", resourceCulture);
            }
        }

        public static string PrintQuality_ImageQuality_Header {
            get {
                return ResourceManager.GetString("PrintQuality_ImageQuality_Header", resourceCulture);
            }
        }

        public static string PrintQuality_ImageQuality_Label {
            get {
                return ResourceManager.GetString("PrintQuality_ImageQuality_Label", resourceCulture);
            }
        }

        public static string PrintQualityPreset_Cad_Name {
            get {
                return ResourceManager.GetString("PrintQualityPreset_Cad_Name", resourceCulture);
            }
        }

        public static string PrintQualityPreset_CadGis_Name {
            get {
                return ResourceManager.GetString("PrintQualityPreset_CadGis_Name", resourceCulture);
            }
        }

        public static string PrintQualityPreset_CadLine_Name {
            get {
                return ResourceManager.GetString("PrintQualityPreset_CadLine_Name", resourceCulture);
            }
        }

        public static string PrintQualityPreset_ColorManagementColorSpace_Header {
            get {
                return ResourceManager.GetString("PrintQualityPreset_ColorManagementColorSpace_Header", resourceCulture);
            }
        }

        public static string PrintQualityPreset_ColorManagementColorSpace_Label {
            get {
                return ResourceManager.GetString("PrintQualityPreset_ColorManagementColorSpace_Label", resourceCulture);
            }
        }

        public static string PrintQualityPreset_Graphics_Name {
            get {
                return ResourceManager.GetString("PrintQualityPreset_Graphics_Name", resourceCulture);
            }
        }

        public static string PrintQualityPreset_GraphicsLine_Name {
            get {
                return ResourceManager.GetString("PrintQualityPreset_GraphicsLine_Name", resourceCulture);
            }
        }

        public static string PrintQualityPreset_GraphicsPhoto_Name {
            get {
                return ResourceManager.GetString("PrintQualityPreset_GraphicsPhoto_Name", resourceCulture);
            }
        }

        public static string PrintQualityPreset_Photo_Name {
            get {
                return ResourceManager.GetString("PrintQualityPreset_Photo_Name", resourceCulture);
            }
        }

        public static string PrintQualityPreset_PrintModeTag_Header {
            get {
                return ResourceManager.GetString("PrintQualityPreset_PrintModeTag_Header", resourceCulture);
            }
        }

        public static string PrintQualityPreset_PrintModeTag_Label {
            get {
                return ResourceManager.GetString("PrintQualityPreset_PrintModeTag_Label", resourceCulture);
            }
        }

        public static string PrintQualityPreset_Scan_Name {
            get {
                return ResourceManager.GetString("PrintQualityPreset_Scan_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_Canceled_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_Canceled_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_Canceling_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_Canceling_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_Coasting_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_Coasting_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_CoastingNoMedia_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_CoastingNoMedia_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_Done_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_Done_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_DoNotPrint_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_DoNotPrint_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_DoNotScan_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_DoNotScan_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_Error_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_Error_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_Folding_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_Folding_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_NoLongLengthPrint_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_NoLongLengthPrint_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_None_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_None_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_Opened_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_Opened_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_Paused_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_Paused_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_PreparingForRip_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_PreparingForRip_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_PreparingToPrint_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_PreparingToPrint_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_Printing_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_Printing_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_QueuedForPrint_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_QueuedForPrint_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_QueuedForRip_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_QueuedForRip_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_Ripping_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_Ripping_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_ScanProcessing_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_ScanProcessing_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_Scheduled_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_Scheduled_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_Scheduling_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_Scheduling_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_Sending_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_Sending_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_Uploading_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_Uploading_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_Waiting_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_Waiting_Name", resourceCulture);
            }
        }

        public static string ProcessingStatuses_WasIntermediate_Name {
            get {
                return ResourceManager.GetString("ProcessingStatuses_WasIntermediate_Name", resourceCulture);
            }
        }

        public static string ProfileConverterManager_ActiveWorkItems_Header {
            get {
                return ResourceManager.GetString("ProfileConverterManager_ActiveWorkItems_Header", resourceCulture);
            }
        }

        public static string ProfileConverterManager_FullProfileFileName_Label {
            get {
                return ResourceManager.GetString("ProfileConverterManager_FullProfileFileName_Label", resourceCulture);
            }
        }

        public static string ProfileConverterManager_PrinterEntries_Label {
            get {
                return ResourceManager.GetString("ProfileConverterManager_PrinterEntries_Label", resourceCulture);
            }
        }

        public static string PsPreset_Default_Name {
            get {
                return ResourceManager.GetString("PsPreset_Default_Name", resourceCulture);
            }
        }

        public static string PsSetting_ApplyTransparency_Header {
            get {
                return ResourceManager.GetString("PsSetting_ApplyTransparency_Header", resourceCulture);
            }
        }

        public static string PsSetting_ApplyTransparency_Label {
            get {
                return ResourceManager.GetString("PsSetting_ApplyTransparency_Label", resourceCulture);
            }
        }

        public static string PsSetting_DitherMode_Header {
            get {
                return ResourceManager.GetString("PsSetting_DitherMode_Header", resourceCulture);
            }
        }

        public static string PsSetting_DitherMode_Label {
            get {
                return ResourceManager.GetString("PsSetting_DitherMode_Label", resourceCulture);
            }
        }

        public static string PsSetting_DitherMode_Tooltip {
            get {
                return ResourceManager.GetString("PsSetting_DitherMode_Tooltip", resourceCulture);
            }
        }

        public static string PsSetting_DitherPPI_Label {
            get {
                return ResourceManager.GetString("PsSetting_DitherPPI_Label", resourceCulture);
            }
        }

        public static string PsSetting_DitherPPI_Tooltip {
            get {
                return ResourceManager.GetString("PsSetting_DitherPPI_Tooltip", resourceCulture);
            }
        }

        public static string PsSetting_MinFeatureSize_Label {
            get {
                return ResourceManager.GetString("PsSetting_MinFeatureSize_Label", resourceCulture);
            }
        }

        public static string PsSetting_MinFeatureSize_Tooltip {
            get {
                return ResourceManager.GetString("PsSetting_MinFeatureSize_Tooltip", resourceCulture);
            }
        }

        public static string PsSetting_MinLineWidth_Label {
            get {
                return ResourceManager.GetString("PsSetting_MinLineWidth_Label", resourceCulture);
            }
        }

        public static string PsSetting_MinLineWidth_Tooltip {
            get {
                return ResourceManager.GetString("PsSetting_MinLineWidth_Tooltip", resourceCulture);
            }
        }

        public static string PsSetting_NoInterpolation_Header {
            get {
                return ResourceManager.GetString("PsSetting_NoInterpolation_Header", resourceCulture);
            }
        }

        public static string PsSetting_NoInterpolation_Label {
            get {
                return ResourceManager.GetString("PsSetting_NoInterpolation_Label", resourceCulture);
            }
        }

        public static string PsSetting_ScreenFrequency_Label {
            get {
                return ResourceManager.GetString("PsSetting_ScreenFrequency_Label", resourceCulture);
            }
        }

        public static string PsSetting_ScreenFrequency_Tooltip {
            get {
                return ResourceManager.GetString("PsSetting_ScreenFrequency_Tooltip", resourceCulture);
            }
        }

        public static string PsSetting_ShowAnnotations_Header {
            get {
                return ResourceManager.GetString("PsSetting_ShowAnnotations_Header", resourceCulture);
            }
        }

        public static string PsSetting_ShowAnnotations_Label {
            get {
                return ResourceManager.GetString("PsSetting_ShowAnnotations_Label", resourceCulture);
            }
        }

        public static string RelayCommandParameterType_SetLeadingEdge_Name {
            get {
                return ResourceManager.GetString("RelayCommandParameterType_SetLeadingEdge_Name", resourceCulture);
            }
        }

        public static string RelayCommandParameterType_SetTrailingEdge_Name {
            get {
                return ResourceManager.GetString("RelayCommandParameterType_SetTrailingEdge_Name", resourceCulture);
            }
        }

        public static string RenderingIntent_Absolute_Name {
            get {
                return ResourceManager.GetString("RenderingIntent_Absolute_Name", resourceCulture);
            }
        }

        public static string RenderingIntent_Perceptual_Name {
            get {
                return ResourceManager.GetString("RenderingIntent_Perceptual_Name", resourceCulture);
            }
        }

        public static string RenderingIntent_Relative_Name {
            get {
                return ResourceManager.GetString("RenderingIntent_Relative_Name", resourceCulture);
            }
        }

        public static string RenderingIntent_Saturation_Name {
            get {
                return ResourceManager.GetString("RenderingIntent_Saturation_Name", resourceCulture);
            }
        }

        public static string RenderingIntent_Unknown_Name {
            get {
                return ResourceManager.GetString("RenderingIntent_Unknown_Name", resourceCulture);
            }
        }

        public static string RgbColorValueReadOnly_ValueB_Header {
            get {
                return ResourceManager.GetString("RgbColorValueReadOnly_ValueB_Header", resourceCulture);
            }
        }

        public static string RgbColorValueReadOnly_ValueB_Tooltip {
            get {
                return ResourceManager.GetString("RgbColorValueReadOnly_ValueB_Tooltip", resourceCulture);
            }
        }

        public static string RgbColorValueReadOnly_ValueG_Header {
            get {
                return ResourceManager.GetString("RgbColorValueReadOnly_ValueG_Header", resourceCulture);
            }
        }

        public static string RgbColorValueReadOnly_ValueG_Tooltip {
            get {
                return ResourceManager.GetString("RgbColorValueReadOnly_ValueG_Tooltip", resourceCulture);
            }
        }

        public static string RgbColorValueReadOnly_ValueR_Header {
            get {
                return ResourceManager.GetString("RgbColorValueReadOnly_ValueR_Header", resourceCulture);
            }
        }
    }
}
