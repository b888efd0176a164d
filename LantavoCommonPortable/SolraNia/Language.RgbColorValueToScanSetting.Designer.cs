namespace SolraNia {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio generiert.
    // Um den Code zu bearbeiten, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder erstellen Sie Ihr VS-Projekt neu.
    public partial class Language {
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die CIEL*a*B* red Tooltip ähnelt.
        /// </summary>
        public static string RgbColorValueReadOnly_ValueR_Tooltip {
            get {
                return ResourceManager.GetString("RgbColorValueReadOnly_ValueR_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Area of interest ähnelt.
        /// </summary>
        public static string Ribbon_Aoi_Label {
            get {
                return ResourceManager.GetString("Ribbon_Aoi_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Accounting ähnelt.
        /// </summary>
        public static string RibbonGroup_Accounting_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Accounting_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Actions ähnelt.
        /// </summary>
        public static string RibbonGroup_Actions_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Actions_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Copies ähnelt.
        /// </summary>
        public static string RibbonGroup_Copies_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Copies_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Cut mode ähnelt.
        /// </summary>
        public static string RibbonGroup_CutMode_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_CutMode_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Deskew ähnelt.
        /// </summary>
        public static string RibbonGroup_Deskew_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Deskew_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Directory handling ähnelt.
        /// </summary>
        public static string RibbonGroup_DirectoryHandling_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_DirectoryHandling_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die File handling ähnelt.
        /// </summary>
        public static string RibbonGroup_FileHandling_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_FileHandling_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die File settings ähnelt.
        /// </summary>
        public static string RibbonGroup_FileSettings_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_FileSettings_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Format ähnelt.
        /// </summary>
        public static string RibbonGroup_Format_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Format_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Label ähnelt.
        /// </summary>
        public static string RibbonGroup_Label_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Label_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Language ähnelt.
        /// </summary>
        public static string RibbonGroup_Language_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Language_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Language ähnelt.
        /// </summary>
        public static string RibbonGroup_Language_Label {
            get {
                return ResourceManager.GetString("RibbonGroup_Language_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die List actions ähnelt.
        /// </summary>
        public static string RibbonGroup_ListActions_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_ListActions_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Viewer ähnelt.
        /// </summary>
        public static string RibbonGroup_ListActions_Label {
            get {
                return ResourceManager.GetString("RibbonGroup_ListActions_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Manipulate ähnelt.
        /// </summary>
        public static string RibbonGroup_Manipulate_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Manipulate_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Margins ähnelt.
        /// </summary>
        public static string RibbonGroup_Margins_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Margins_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Media ähnelt.
        /// </summary>
        public static string RibbonGroup_Media_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Media_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Size ähnelt.
        /// </summary>
        public static string RibbonGroup_MediaSize_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_MediaSize_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Nesting ähnelt.
        /// </summary>
        public static string RibbonGroup_Nesting_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Nesting_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Offset ähnelt.
        /// </summary>
        public static string RibbonGroup_Offset_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Offset_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Order ähnelt.
        /// </summary>
        public static string RibbonGroup_Order_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Order_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Actions ähnelt.
        /// </summary>
        public static string RibbonGroup_OrderActions_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_OrderActions_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Original settings ähnelt.
        /// </summary>
        public static string RibbonGroup_OriginalSettings_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_OriginalSettings_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Other options ähnelt.
        /// </summary>
        public static string RibbonGroup_OtherOptions_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_OtherOptions_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Paneling ähnelt.
        /// </summary>
        public static string RibbonGroup_Paneling_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Paneling_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Panes ähnelt.
        /// </summary>
        public static string RibbonGroup_Panes_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Panes_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Placement ähnelt.
        /// </summary>
        public static string RibbonGroup_Placement_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Placement_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ... by order ähnelt.
        /// </summary>
        public static string RibbonGroup_PlacementByOrder_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_PlacementByOrder_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ... on page ähnelt.
        /// </summary>
        public static string RibbonGroup_PlacementOnPage_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_PlacementOnPage_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ... on printer ähnelt.
        /// </summary>
        public static string RibbonGroup_PlacementOnPrinter_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_PlacementOnPrinter_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Print quality ähnelt.
        /// </summary>
        public static string RibbonGroup_PrintQuality_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_PrintQuality_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Remove borders ähnelt.
        /// </summary>
        public static string RibbonGroup_RemoveBorders_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_RemoveBorders_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Renaming and manipulate ähnelt.
        /// </summary>
        public static string RibbonGroup_RenamingManipulate_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_RenamingManipulate_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Resolution ähnelt.
        /// </summary>
        public static string RibbonGroup_Resolution_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Resolution_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Resolution ähnelt.
        /// </summary>
        public static string RibbonGroup_Resolution_Label {
            get {
                return ResourceManager.GetString("RibbonGroup_Resolution_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scaling ähnelt.
        /// </summary>
        public static string RibbonGroup_Scaling_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Scaling_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scan quality ähnelt.
        /// </summary>
        public static string RibbonGroup_ScanQuality_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_ScanQuality_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Secure printing ähnelt.
        /// </summary>
        public static string RibbonGroup_SecurePrinting_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_SecurePrinting_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Selection ähnelt.
        /// </summary>
        public static string RibbonGroup_Selection_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Selection_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Separator sheets ähnelt.
        /// </summary>
        public static string RibbonGroup_SeparatorSheets_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_SeparatorSheets_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Submit ähnelt.
        /// </summary>
        public static string RibbonGroup_Submit_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Submit_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Templates ähnelt.
        /// </summary>
        public static string RibbonGroup_Templates_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Templates_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Two-up printing ähnelt.
        /// </summary>
        public static string RibbonGroup_TwoUpPrinting_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_TwoUpPrinting_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Units ähnelt.
        /// </summary>
        public static string RibbonGroup_Units_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_Units_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Units ähnelt.
        /// </summary>
        public static string RibbonGroup_Units_Label {
            get {
                return ResourceManager.GetString("RibbonGroup_Units_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Use wastage ähnelt.
        /// </summary>
        public static string RibbonGroup_UseWastage_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_UseWastage_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die View ähnelt.
        /// </summary>
        public static string RibbonGroup_View_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_View_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Viewer tools ähnelt.
        /// </summary>
        public static string RibbonGroup_ViewerTools_Header {
            get {
                return ResourceManager.GetString("RibbonGroup_ViewerTools_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Actions ähnelt.
        /// </summary>
        public static string RibbonTab_Actions_Header {
            get {
                return ResourceManager.GetString("RibbonTab_Actions_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Advanced ähnelt.
        /// </summary>
        public static string RibbonTab_Advanced_Header {
            get {
                return ResourceManager.GetString("RibbonTab_Advanced_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die AOI ähnelt.
        /// </summary>
        public static string RibbonTab_AOI_Header {
            get {
                return ResourceManager.GetString("RibbonTab_AOI_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Basic ähnelt.
        /// </summary>
        public static string RibbonTab_Basic_Header {
            get {
                return ResourceManager.GetString("RibbonTab_Basic_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Home ähnelt.
        /// </summary>
        public static string RibbonTab_Home_Header {
            get {
                return ResourceManager.GetString("RibbonTab_Home_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Order actions ähnelt.
        /// </summary>
        public static string RibbonTab_OrderActions_Header {
            get {
                return ResourceManager.GetString("RibbonTab_OrderActions_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Preferences ähnelt.
        /// </summary>
        public static string RibbonTab_Preferences_Header {
            get {
                return ResourceManager.GetString("RibbonTab_Preferences_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Settings ähnelt.
        /// </summary>
        public static string RibbonTab_Settings_Header {
            get {
                return ResourceManager.GetString("RibbonTab_Settings_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sort ähnelt.
        /// </summary>
        public static string RibbonTab_Sort_Header {
            get {
                return ResourceManager.GetString("RibbonTab_Sort_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No file in progress. ähnelt.
        /// </summary>
        public static string RibbonTab_Status_Content_NoFileInProgress {
            get {
                return ResourceManager.GetString("RibbonTab_Status_Content_NoFileInProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die In progress. ähnelt.
        /// </summary>
        public static string RibbonTab_Status_Header_InProgress {
            get {
                return ResourceManager.GetString("RibbonTab_Status_Header_InProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ready ähnelt.
        /// </summary>
        public static string RibbonTab_Status_Header_Ready {
            get {
                return ResourceManager.GetString("RibbonTab_Status_Header_Ready", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Administrator ähnelt.
        /// </summary>
        public static string Role_Administrator_Name {
            get {
                return ResourceManager.GetString("Role_Administrator_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Anonymous ähnelt.
        /// </summary>
        public static string Role_Anonymous_Name {
            get {
                return ResourceManager.GetString("Role_Anonymous_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Display name ähnelt.
        /// </summary>
        public static string Role_DisplayName_Header {
            get {
                return ResourceManager.GetString("Role_DisplayName_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Display name ähnelt.
        /// </summary>
        public static string Role_DisplayName_Label {
            get {
                return ResourceManager.GetString("Role_DisplayName_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Features ähnelt.
        /// </summary>
        public static string Role_Features_Header {
            get {
                return ResourceManager.GetString("Role_Features_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Features ähnelt.
        /// </summary>
        public static string Role_Features_Label {
            get {
                return ResourceManager.GetString("Role_Features_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Service Technician ähnelt.
        /// </summary>
        public static string Role_ServiceTechnician_Name {
            get {
                return ResourceManager.GetString("Role_ServiceTechnician_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die User ähnelt.
        /// </summary>
        public static string Role_User_Name {
            get {
                return ResourceManager.GetString("Role_User_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Media alignment ähnelt.
        /// </summary>
        public static string RollWidthMapping_Alignment_Header {
            get {
                return ResourceManager.GetString("RollWidthMapping_Alignment_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Delay for next page ähnelt.
        /// </summary>
        public static string RollWidthMapping_DelayForNextPage_Header {
            get {
                return ResourceManager.GetString("RollWidthMapping_DelayForNextPage_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fallback rotation landscape mode ähnelt.
        /// </summary>
        public static string RollWidthMapping_FallbackRotationLandscape_Header {
            get {
                return ResourceManager.GetString("RollWidthMapping_FallbackRotationLandscape_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fallback rotation portrait mode ähnelt.
        /// </summary>
        public static string RollWidthMapping_FallbackRotationPortrait_Header {
            get {
                return ResourceManager.GetString("RollWidthMapping_FallbackRotationPortrait_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Legend location ähnelt.
        /// </summary>
        public static string RollWidthMapping_LegendLocation_Header {
            get {
                return ResourceManager.GetString("RollWidthMapping_LegendLocation_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Snap to length (unit: &quot;length/pitch unit&quot;) ähnelt.
        /// </summary>
        public static string RollWidthMapping_SnapToLength_Header {
            get {
                return ResourceManager.GetString("RollWidthMapping_SnapToLength_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fold program ähnelt.
        /// </summary>
        public static string RollWidthMappingHelper_FoldingProgram_Header {
            get {
                return ResourceManager.GetString("RollWidthMappingHelper_FoldingProgram_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Media size ähnelt.
        /// </summary>
        public static string RollWidthMappingHelper_MediaSize_Header {
            get {
                return ResourceManager.GetString("RollWidthMappingHelper_MediaSize_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Automatic ähnelt.
        /// </summary>
        public static string Rotation_Automatic_Name {
            get {
                return ResourceManager.GetString("Rotation_Automatic_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Invalid ähnelt.
        /// </summary>
        public static string Rotation_Invalid_Name {
            get {
                return ResourceManager.GetString("Rotation_Invalid_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rotate180 ähnelt.
        /// </summary>
        public static string Rotation_Rotate180_Name {
            get {
                return ResourceManager.GetString("Rotation_Rotate180_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rotate270 ähnelt.
        /// </summary>
        public static string Rotation_Rotate270_Name {
            get {
                return ResourceManager.GetString("Rotation_Rotate270_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rotate90 ähnelt.
        /// </summary>
        public static string Rotation_Rotate90_Name {
            get {
                return ResourceManager.GetString("Rotation_Rotate90_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die RotateNo ähnelt.
        /// </summary>
        public static string Rotation_RotateNo_Name {
            get {
                return ResourceManager.GetString("Rotation_RotateNo_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Undefined ähnelt.
        /// </summary>
        public static string Rotation_Undefined_Name {
            get {
                return ResourceManager.GetString("Rotation_Undefined_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unknown ähnelt.
        /// </summary>
        public static string Rotation_Unknown_Name {
            get {
                return ResourceManager.GetString("Rotation_Unknown_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Private template ähnelt.
        /// </summary>
        public static string SaveTemplateDialog_IsPrivateTemplate_Label {
            get {
                return ResourceManager.GetString("SaveTemplateDialog_IsPrivateTemplate_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Should this template be visible for all users? ähnelt.
        /// </summary>
        public static string SaveTemplateDialog_PublicTemplate_Warning {
            get {
                return ResourceManager.GetString("SaveTemplateDialog_PublicTemplate_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scales the image by the specified percent ähnelt.
        /// </summary>
        public static string ScaleBy_ScaleByFactor_Name {
            get {
                return ResourceManager.GetString("ScaleBy_ScaleByFactor_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scales the image by the specified percent to fill the media, for example: &apos;ScaleToPage&apos; = 90 means that the image is initially scaled to 90% of the media length, but scaled according to the media width if this would exceed the (explicitly set) media length.
        ///If this setting is processed by the &apos;Autoselect&apos; scaling mode, the &apos;Maximum scale&apos; factor specifies the upper bound for scaling. If automatic scaling only should scale up, use &apos;Scale to page&apos; as &apos;max scale&apos; mode.
        ///This setting is not processed in scaling mode &apos;Maximum scale&apos;. ähnelt.
        /// </summary>
        public static string ScaleBy_ScaleByFactor_Tooltip {
            get {
                return ResourceManager.GetString("ScaleBy_ScaleByFactor_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scales each page independently so that the imagesâ€ height is exactly equal to the height of its physical media. ähnelt.
        /// </summary>
        public static string ScaleBy_ScaleByHeight_Name {
            get {
                return ResourceManager.GetString("ScaleBy_ScaleByHeight_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Specifies the scaling mode used to enlarge or reduce the final image..
        ///Portrait mode means that images will always be printed with the height being the longer edge of the image, and vice versa.  ähnelt.
        /// </summary>
        public static string ScaleBy_ScaleByHeight_Tooltip {
            get {
                return ResourceManager.GetString("ScaleBy_ScaleByHeight_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scales each page independently so that the imagesâ€ longer edge is exactly equal to the longer edge of its physical media. ähnelt.
        /// </summary>
        public static string ScaleBy_ScaleByLongEdge_Name {
            get {
                return ResourceManager.GetString("ScaleBy_ScaleByLongEdge_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Specifies the scaling mode used to enlarge or reduce the final image..
        ///Portrait mode means that images will always be printed with the height being the longer edge of the image, and vice versa.
        ///(older JAVA-printing standard and obsolete). ähnelt.
        /// </summary>
        public static string ScaleBy_ScaleByLongEdge_Tooltip {
            get {
                return ResourceManager.GetString("ScaleBy_ScaleByLongEdge_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scales each page independently so that the imagesâ€ shorter edge is exactly equal to the shorter edge of its physical media. ähnelt.
        /// </summary>
        public static string ScaleBy_ScaleByShortEdge_Name {
            get {
                return ResourceManager.GetString("ScaleBy_ScaleByShortEdge_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Specifies the scaling mode used to enlarge or reduce the final image..
        ///Portrait mode means that images will always be printed with the height being the longer edge of the image, and vice versa.
        ///(older JAVA-printing standard and obsolete). ähnelt.
        /// </summary>
        public static string ScaleBy_ScaleByShortEdge_Tooltip {
            get {
                return ResourceManager.GetString("ScaleBy_ScaleByShortEdge_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scales each page independently so that the imagesâ€ width is exactly equal to the width of its physical media. ähnelt.
        /// </summary>
        public static string ScaleBy_ScaleByWidth_Name {
            get {
                return ResourceManager.GetString("ScaleBy_ScaleByWidth_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Specifies the scaling mode used to enlarge or reduce the final image..
        ///Portrait mode means that images will always be printed with the height being the longer edge of the image, and vice versa.  ähnelt.
        /// </summary>
        public static string ScaleBy_ScaleByWidth_Tooltip {
            get {
                return ResourceManager.GetString("ScaleBy_ScaleByWidth_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scale to maximum ähnelt.
        /// </summary>
        public static string ScaleBy_ScaleToMaximum_Name {
            get {
                return ResourceManager.GetString("ScaleBy_ScaleToMaximum_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scale to page ähnelt.
        /// </summary>
        public static string ScaleBy_ScaleToPage_Name {
            get {
                return ResourceManager.GetString("ScaleBy_ScaleToPage_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unknown ähnelt.
        /// </summary>
        public static string ScaleBy_Unknown_Name {
            get {
                return ResourceManager.GetString("ScaleBy_Unknown_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scaling settings ähnelt.
        /// </summary>
        public static string ScaleFactorsProvider_ScaleFactors_Header {
            get {
                return ResourceManager.GetString("ScaleFactorsProvider_ScaleFactors_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scaling settings ähnelt.
        /// </summary>
        public static string ScaleFactorsProvider_ScaleFactors_Label {
            get {
                return ResourceManager.GetString("ScaleFactorsProvider_ScaleFactors_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Specifies the scaling for different dimensions through metrics factors for X and Y-scaling. If not used explicitly the scaling factors are evaluated from the scaling settings in the header section (width and height in points). For a bitmap images the scaling factors are computed as the stretch and scan factor of the bitmap. ähnelt.
        /// </summary>
        public static string ScaleFactorsProvider_ScaleFactors_Tooltip {
            get {
                return ResourceManager.GetString("ScaleFactorsProvider_ScaleFactors_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Height ähnelt.
        /// </summary>
        public static string ScalingSetting_Height_Header {
            get {
                return ResourceManager.GetString("ScalingSetting_Height_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Describes the in the task ticket  height in task ticket points (1/72 inch) . ähnelt.
        /// </summary>
        public static string ScalingSetting_Height_Tooltip {
            get {
                return ResourceManager.GetString("ScalingSetting_Height_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Long edge ähnelt.
        /// </summary>
        public static string ScalingSetting_LongEdge_Header {
            get {
                return ResourceManager.GetString("ScalingSetting_LongEdge_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Describes the in the task ticket  long edge in points (1/72 inch) . ähnelt.
        /// </summary>
        public static string ScalingSetting_LongEdge_Tooltip {
            get {
                return ResourceManager.GetString("ScalingSetting_LongEdge_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Maximum scale ähnelt.
        /// </summary>
        public static string ScalingSetting_MaximumScaleMode_Header {
            get {
                return ResourceManager.GetString("ScalingSetting_MaximumScaleMode_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Describes no scaling enforcement (&apos;ScaleToMaximum&apos;) for the 
        ///maximum scaling mode .
        /// </summary>
        public static string ScalingSetting_MaximumScaleMode_Tooltip {
            get {
                return ResourceManager.GetString("ScalingSetting_MaximumScaleMode_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scaling mode ähnelt.
        /// </summary>
        public static string ScalingSetting_ScaleBy_Header {
            get {
                return ResourceManager.GetString("ScalingSetting_ScaleBy_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Short edge ähnelt.
        /// </summary>
        public static string ScalingSetting_ShortEdge_Header {
            get {
                return ResourceManager.GetString("ScalingSetting_ShortEdge_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Describes the in the task ticket  short edge in points (1/72 inch). ähnelt.
        /// </summary>
        public static string ScalingSetting_ShortEdge_Tooltip {
            get {
                return ResourceManager.GetString("ScalingSetting_ShortEdge_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Width ähnelt.
        /// </summary>
        public static string ScalingSetting_Width_Header {
            get {
                return ResourceManager.GetString("ScalingSetting_Width_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Describes the media width in task ticket points (1/72 inch) . ähnelt.
        /// </summary>
        public static string ScalingSetting_Width_Tooltip {
            get {
                return ResourceManager.GetString("ScalingSetting_Width_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die area –ß no color pixel:. ähnelt.
        /// </summary>
        public static string ScanCounter_ColorArea_Label {
            get {
                return ResourceManager.GetString("ScanCounter_ColorArea_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die color –ß no color pixel:. ähnelt.
        /// </summary>
        public static string ScanCounter_ColorCount_Label {
            get {
                return ResourceManager.GetString("ScanCounter_ColorCount_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Counter  ähnelt.
        /// </summary>
        public static string ScanCounter_Count_Label {
            get {
                return ResourceManager.GetString("ScanCounter_Count_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die area B/W-Pixel: ähnelt.
        /// </summary>
        public static string ScanCounter_MonoArea_Label {
            get {
                return ResourceManager.GetString("ScanCounter_MonoArea_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die B/W-Pixel: ähnelt.
        /// </summary>
        public static string ScanCounter_MonoCount_Label {
            get {
                return ResourceManager.GetString("ScanCounter_MonoCount_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die no of runs ähnelt.
        /// </summary>
        public static string ScanCounter_RunLength_Label {
            get {
                return ResourceManager.GetString("ScanCounter_RunLength_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scan request button is being pressed ähnelt.
        /// </summary>
        public static string ScannerActivities_ButtonScanRequestPressed_Name {
            get {
                return ResourceManager.GetString("ScannerActivities_ButtonScanRequestPressed_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The scanner hardware is busy and can not handle other commands coming from the controller ähnelt.
        /// </summary>
        public static string ScannerActivities_ScannerHardwareBusy_Name {
            get {
                return ResourceManager.GetString("ScannerActivities_ScannerHardwareBusy_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The connection to the scanner hardware has been cut from the controller side. If available below the  this information could be used to gather more information about the location of the problem ähnelt.
        /// </summary>
        public static string ScannerActivities_ScannerInitializing_Name {
            get {
                return ResourceManager.GetString("ScannerActivities_ScannerInitializing_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The scanner is ready to scan ähnelt.
        /// </summary>
        public static string ScannerActivities_ScannerReady_Name {
            get {
                return ResourceManager.GetString("ScannerActivities_ScannerReady_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ScannerSleep mode: remove document from feeder ähnelt.
        /// </summary>
        public static string ScannerActivities_ScannerSleepMode_Name {
            get {
                return ResourceManager.GetString("ScannerActivities_ScannerSleepMode_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Document is different from the previous loaded document ähnelt.
        /// </summary>
        public static string ScannerDocumentState_DocumentChanged_Name {
            get {
                return ResourceManager.GetString("ScannerDocumentState_DocumentChanged_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The last page of the document has been scanned and the document has been ejected ähnelt.
        /// </summary>
        public static string ScannerDocumentState_DocumentEndOfMedia_Name {
            get {
                return ResourceManager.GetString("ScannerDocumentState_DocumentEndOfMedia_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The document loaded into the scanner is incorrect, for example with the wrong scan direction. The document has to be ejected and the correct one inserted before the jam has been solved ähnelt.
        /// </summary>
        public static string ScannerDocumentState_DocumentIncorrect_Name {
            get {
                return ResourceManager.GetString("ScannerDocumentState_DocumentIncorrect_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The document is loaded and it’s header information can be read. It is close for scanning but the scanned data is no valid input till the document has been closed ähnelt.
        /// </summary>
        public static string ScannerDocumentState_DocumentLoaded_Name {
            get {
                return ResourceManager.GetString("ScannerDocumentState_DocumentLoaded_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The document has been loaded into the scanner. The scanner is now reading the header information ähnelt.
        /// </summary>
        public static string ScannerDocumentState_DocumentLoading_Name {
            get {
                return ResourceManager.GetString("ScannerDocumentState_DocumentLoading_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No document loaded into the scanner. ähnelt.
        /// </summary>
        public static string ScannerDocumentState_DocumentNotLoaded_Name {
            get {
                return ResourceManager.GetString("ScannerDocumentState_DocumentNotLoaded_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unknown ähnelt.
        /// </summary>
        public static string ScannerDocumentState_Unknown_Name {
            get {
                return ResourceManager.GetString("ScannerDocumentState_Unknown_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Document jam ähnelt.
        /// </summary>
        public static string ScannerError_ScannerDocumentJam_Name {
            get {
                return ResourceManager.GetString("ScannerError_ScannerDocumentJam_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scanner hardware error ähnelt.
        /// </summary>
        public static string ScannerError_ScannerHardwareError_Name {
            get {
                return ResourceManager.GetString("ScannerError_ScannerHardwareError_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die  lowerDocu problem ähnelt.
        /// </summary>
        public static string ScannerError_ScannerLowerDocu_Name {
            get {
                return ResourceManager.GetString("ScannerError_ScannerLowerDocu_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die  not accessible (no power on/not connected) ähnelt.
        /// </summary>
        public static string ScannerError_ScannerNotAccessible_Name {
            get {
                return ResourceManager.GetString("ScannerError_ScannerNotAccessible_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Document jam ähnelt.
        /// </summary>
        public static string ScannerErrors_ScannerDocumentJam_Name {
            get {
                return ResourceManager.GetString("ScannerErrors_ScannerDocumentJam_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scanner hardware error ähnelt.
        /// </summary>
        public static string ScannerErrors_ScannerHardwareError_Name {
            get {
                return ResourceManager.GetString("ScannerErrors_ScannerHardwareError_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die  lowerDocu problem ähnelt.
        /// </summary>
        public static string ScannerErrors_ScannerLowerDocu_Name {
            get {
                return ResourceManager.GetString("ScannerErrors_ScannerLowerDocu_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die  not accessible (no power on/not connected) ähnelt.
        /// </summary>
        public static string ScannerErrors_ScannerNotAccessible_Name {
            get {
                return ResourceManager.GetString("ScannerErrors_ScannerNotAccessible_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Document jam ähnelt.
        /// </summary>
        public static string ScannerHardwareState_ScannerDocumentJam_Name {
            get {
                return ResourceManager.GetString("ScannerHardwareState_ScannerDocumentJam_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scanner hardware busy ähnelt.
        /// </summary>
        public static string ScannerHardwareState_ScannerHardwareBusy_Name {
            get {
                return ResourceManager.GetString("ScannerHardwareState_ScannerHardwareBusy_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scanner hardware error ähnelt.
        /// </summary>
        public static string ScannerHardwareState_ScannerHardwareError_Name {
            get {
                return ResourceManager.GetString("ScannerHardwareState_ScannerHardwareError_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scanner initializing ähnelt.
        /// </summary>
        public static string ScannerHardwareState_ScannerInitializing_Name {
            get {
                return ResourceManager.GetString("ScannerHardwareState_ScannerInitializing_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die  lowerDocu problem ähnelt.
        /// </summary>
        public static string ScannerHardwareState_ScannerLowerDocu_Name {
            get {
                return ResourceManager.GetString("ScannerHardwareState_ScannerLowerDocu_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scanner not accessible ähnelt.
        /// </summary>
        public static string ScannerHardwareState_ScannerNotAccessible_Name {
            get {
                return ResourceManager.GetString("ScannerHardwareState_ScannerNotAccessible_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scanner ready ähnelt.
        /// </summary>
        public static string ScannerHardwareState_ScannerReady_Name {
            get {
                return ResourceManager.GetString("ScannerHardwareState_ScannerReady_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scanner sleep mode ähnelt.
        /// </summary>
        public static string ScannerHardwareState_ScannerSleepMode_Name {
            get {
                return ResourceManager.GetString("ScannerHardwareState_ScannerSleepMode_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unknown ähnelt.
        /// </summary>
        public static string ScannerHardwareState_Unknown_Name {
            get {
                return ResourceManager.GetString("ScannerHardwareState_Unknown_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Automatic thresholding ähnelt.
        /// </summary>
        public static string ScannerSpecificSetting_AutomaticThresholdMode_Label {
            get {
                return ResourceManager.GetString("ScannerSpecificSetting_AutomaticThresholdMode_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Despeckle (noise removal) ähnelt.
        /// </summary>
        public static string ScannerSpecificSetting_Despeckle_Label {
            get {
                return ResourceManager.GetString("ScannerSpecificSetting_Despeckle_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Original type ähnelt.
        /// </summary>
        public static string ScannerSpecificSetting_KipScanOriginalType_Label {
            get {
                return ResourceManager.GetString("ScannerSpecificSetting_KipScanOriginalType_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Background removal level ähnelt.
        /// </summary>
        public static string ScannerSpecificSetting_RemoveBackground_Label {
            get {
                return ResourceManager.GetString("ScannerSpecificSetting_RemoveBackground_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sharpness ähnelt.
        /// </summary>
        public static string ScannerSpecificSetting_Sharpness_Label {
            get {
                return ResourceManager.GetString("ScannerSpecificSetting_Sharpness_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Manipulates the edge enhancement filter in the scanner (0 .. 127). ähnelt.
        /// </summary>
        public static string ScannerSpecificSetting_Sharpness_Tooltip {
            get {
                return ResourceManager.GetString("ScannerSpecificSetting_Sharpness_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Threshold level ähnelt.
        /// </summary>
        public static string ScannerSpecificSetting_Threshold_Label {
            get {
                return ResourceManager.GetString("ScannerSpecificSetting_Threshold_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Manipulates the binarization threshold of the scanner (0 .. 255). If the level is 0, the threshold calculated in 
        ///*-gdoprint/settings is used ähnelt.
        /// </summary>
        public static string ScannerSpecificSetting_Threshold_Tooltip {
            get {
                return ResourceManager.GetString("ScannerSpecificSetting_Threshold_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Draft ähnelt.
        /// </summary>
        public static string ScanQuality_Draft_Label {
            get {
                return ResourceManager.GetString("ScanQuality_Draft_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Draft ähnelt.
        /// </summary>
        public static string ScanQuality_Draft_Name {
            get {
                return ResourceManager.GetString("ScanQuality_Draft_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Normal ähnelt.
        /// </summary>
        public static string ScanQuality_Normal_Label {
            get {
                return ResourceManager.GetString("ScanQuality_Normal_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Normal ähnelt.
        /// </summary>
        public static string ScanQuality_Normal_Name {
            get {
                return ResourceManager.GetString("ScanQuality_Normal_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Quality ähnelt.
        /// </summary>
        public static string ScanQuality_Quality_Label {
            get {
                return ResourceManager.GetString("ScanQuality_Quality_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Quality ähnelt.
        /// </summary>
        public static string ScanQuality_Quality_Name {
            get {
                return ResourceManager.GetString("ScanQuality_Quality_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unknown ähnelt.
        /// </summary>
        public static string ScanQuality_Unknown_Name {
            get {
                return ResourceManager.GetString("ScanQuality_Unknown_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Black/white or gray active ähnelt.
        /// </summary>
        public static string ScanQualityPreset_BlackAndWhiteOrGrayActive_Header {
            get {
                return ResourceManager.GetString("ScanQualityPreset_BlackAndWhiteOrGrayActive_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die True, if one of this scanner color modes is chosen for scanning (&apos;color&apos;,&apos;bw&apos;,&apos;gray&apos;) ähnelt.
        /// </summary>
        public static string ScanQualityPreset_BlackAndWhiteOrGrayActive_Label {
            get {
                return ResourceManager.GetString("ScanQualityPreset_BlackAndWhiteOrGrayActive_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Color active ähnelt.
        /// </summary>
        public static string ScanQualityPreset_ColorActive_Header {
            get {
                return ResourceManager.GetString("ScanQualityPreset_ColorActive_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die True if color mode &apos;color&apos; is used, false otherwise ähnelt.
        /// </summary>
        public static string ScanQualityPreset_ColorActive_Label {
            get {
                return ResourceManager.GetString("ScanQualityPreset_ColorActive_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Color filter chain ähnelt.
        /// </summary>
        public static string ScanQualityPreset_FilterChainColor_Label {
            get {
                return ResourceManager.GetString("ScanQualityPreset_FilterChainColor_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Line ähnelt.
        /// </summary>
        public static string ScanQualityPreset_Line_Name {
            get {
                return ResourceManager.GetString("ScanQualityPreset_Line_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Line-photo ähnelt.
        /// </summary>
        public static string ScanQualityPreset_LinePhoto_Name {
            get {
                return ResourceManager.GetString("ScanQualityPreset_LinePhoto_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Line Photo KIP 2300 ähnelt.
        /// </summary>
        public static string ScanQualityPreset_LinePhoto2300_Name {
            get {
                return ResourceManager.GetString("ScanQualityPreset_LinePhoto2300_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Photo ähnelt.
        /// </summary>
        public static string ScanQualityPreset_Photo_Name {
            get {
                return ResourceManager.GetString("ScanQualityPreset_Photo_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Photo KIP 2300 ähnelt.
        /// </summary>
        public static string ScanQualityPreset_Photo2300_Name {
            get {
                return ResourceManager.GetString("ScanQualityPreset_Photo2300_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Color mode ähnelt.
        /// </summary>
        public static string ScanSetting_ColorMode_Header {
            get {
                return ResourceManager.GetString("ScanSetting_ColorMode_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Color mode ähnelt.
        /// </summary>
        public static string ScanSetting_ColorMode_Label {
            get {
                return ResourceManager.GetString("ScanSetting_ColorMode_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Color(s) returned while scanning. ähnelt.
        /// </summary>
        public static string ScanSetting_ColorMode_Tooltip {
            get {
                return ResourceManager.GetString("ScanSetting_ColorMode_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die True, if a preprocessing skew correction for acquired page images should be performed, false otherwise ähnelt.
        /// </summary>
        public static string ScanSetting_DoDeskew_Tooltip {
            get {
                return ResourceManager.GetString("ScanSetting_DoDeskew_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Do multiple pages ähnelt.
        /// </summary>
        public static string ScanSetting_DoMultipage_Label {
            get {
                return ResourceManager.GetString("ScanSetting_DoMultipage_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die True if complete document is to be scanned, otherwise only single page is scanned ähnelt.
        /// </summary>
        public static string ScanSetting_DoMultipage_Tooltip {
            get {
                return ResourceManager.GetString("ScanSetting_DoMultipage_Tooltip", resourceCulture);
            }
        }
    }
}
