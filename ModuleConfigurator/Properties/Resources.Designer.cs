namespace ModuleConfigurator.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, использованного этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ModuleConfigurator.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурсов со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AboutWindow_AssemblyCompany {
            get {
                return ResourceManager.GetString("AboutWindow_AssemblyCompany", resourceCulture);
            }
        }
        
        public static string AboutWindow_AssemblyCopyright {
            get {
                return ResourceManager.GetString("AboutWindow_AssemblyCopyright", resourceCulture);
            }
        }
        
        public static string AboutWindow_AssemblyVersion {
            get {
                return ResourceManager.GetString("AboutWindow_AssemblyVersion", resourceCulture);
            }
        }
        
        public static string AboutWindow_Description {
            get {
                return ResourceManager.GetString("AboutWindow_Description", resourceCulture);
            }
        }
        
        public static string AboutWindow_History {
            get {
                return ResourceManager.GetString("AboutWindow_History", resourceCulture);
            }
        }
        
        public static string AboutWindow_HistoryFileName {
            get {
                return ResourceManager.GetString("AboutWindow_HistoryFileName", resourceCulture);
            }
        }
        
        public static string AboutWindow_ProgramName {
            get {
                return ResourceManager.GetString("AboutWindow_ProgramName", resourceCulture);
            }
        }
        
        public static string AddressHexValidation_PleaseEnterAddressInHex {
            get {
                return ResourceManager.GetString("AddressHexValidation_PleaseEnterAddressInHex", resourceCulture);
            }
        }
        
        public static string All {
            get {
                return ResourceManager.GetString("All", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        public static string Commands {
            get {
                return ResourceManager.GetString("Commands", resourceCulture);
            }
        }
        
        public static string CommunicationView_Caching {
            get {
                return ResourceManager.GetString("CommunicationView_Caching", resourceCulture);
            }
        }
        
        public static string CommunicationView_Commands {
            get {
                return ResourceManager.GetString("CommunicationView_Commands", resourceCulture);
            }
        }
        
        public static string CommunicationView_CommunicationType {
            get {
                return ResourceManager.GetString("CommunicationView_CommunicationType", resourceCulture);
            }
        }
        
        public static string CommunicationView_ConnectToModule {
            get {
                return ResourceManager.GetString("CommunicationView_ConnectToModule", resourceCulture);
            }
        }
        
        public static string CommunicationView_DisconnectModule {
            get {
                return ResourceManager.GetString("CommunicationView_DisconnectModule", resourceCulture);
            }
        }
        
        public static string CommunicationView_LockAlarmLogic {
            get {
                return ResourceManager.GetString("CommunicationView_LockAlarmLogic", resourceCulture);
            }
        }
        
        public static string CommunicationView_ModuleCommanucatorTools {
            get {
                return ResourceManager.GetString("CommunicationView_ModuleCommanucatorTools", resourceCulture);
            }
        }
        
        public static string CommunicationView_ReadAllFromModule {
            get {
                return ResourceManager.GetString("CommunicationView_ReadAllFromModule", resourceCulture);
            }
        }
        
        public static string CommunicationView_ReadCurrentNode {
            get {
                return ResourceManager.GetString("CommunicationView_ReadCurrentNode", resourceCulture);
            }
        }
        
        public static string CommunicationView_ResetModule {
            get {
                return ResourceManager.GetString("CommunicationView_ResetModule", resourceCulture);
            }
        }
        
        public static string CommunicationView_SaveInEEPROM {
            get {
                return ResourceManager.GetString("CommunicationView_SaveInEEPROM", resourceCulture);
            }
        }
        
        public static string CommunicationView_UnlockAlarmLogic {
            get {
                return ResourceManager.GetString("CommunicationView_UnlockAlarmLogic", resourceCulture);
            }
        }
        
        public static string CommunicationView_VerifyData {
            get {
                return ResourceManager.GetString("CommunicationView_VerifyData", resourceCulture);
            }
        }
        
        public static string CommunicationView_WriteAllToModule {
            get {
                return ResourceManager.GetString("CommunicationView_WriteAllToModule", resourceCulture);
            }
        }
        
        public static string CommunicationView_WriteCurrentNode {
            get {
                return ResourceManager.GetString("CommunicationView_WriteCurrentNode", resourceCulture);
            }
        }
        
        public static string CommunicationViewModel_CommandError {
            get {
                return ResourceManager.GetString("CommunicationViewModel_CommandError", resourceCulture);
            }
        }
        
        public static string CommunicationViewModel_CommandLockAlarmLogicNotFound {
            get {
                return ResourceManager.GetString("CommunicationViewModel_CommandLockAlarmLogicNotFound", resourceCulture);
            }
        }
        
        public static string CommunicationViewModel_CommandResetModuleNotFound {
            get {
                return ResourceManager.GetString("CommunicationViewModel_CommandResetModuleNotFound", resourceCulture);
            }
        }
        
        public static string CommunicationViewModel_CommandSaveToEEPORMNotFound {
            get {
                return ResourceManager.GetString("CommunicationViewModel_CommandSaveToEEPORMNotFound", resourceCulture);
            }
        }
        
        public static string CommunicationViewModel_CommandSuccess {
            get {
                return ResourceManager.GetString("CommunicationViewModel_CommandSuccess", resourceCulture);
            }
        }
        
        public static string CommunicationViewModel_CommandUnockAlarmLogicNotFound {
            get {
                return ResourceManager.GetString("CommunicationViewModel_CommandUnockAlarmLogicNotFound", resourceCulture);
            }
        }
        
        public static string CommunicationViewModel_ErrorWritingParam {
            get {
                return ResourceManager.GetString("CommunicationViewModel_ErrorWritingParam", resourceCulture);
            }
        }
        
        public static string CommunicationViewModel_ErrorWritingParams {
            get {
                return ResourceManager.GetString("CommunicationViewModel_ErrorWritingParams", resourceCulture);
            }
        }
        
        public static string CommunicationViewModel_NotDetermined {
            get {
                return ResourceManager.GetString("CommunicationViewModel_NotDetermined", resourceCulture);
            }
        }
        
        public static string CommunicationViewModel_PerformCommand {
            get {
                return ResourceManager.GetString("CommunicationViewModel_PerformCommand", resourceCulture);
            }
        }
        
        public static string CommunicationViewModel_Reading {
            get {
                return ResourceManager.GetString("CommunicationViewModel_Reading", resourceCulture);
            }
        }
        
        public static string CommunicationViewModel_SaveToEEPROMQuestion {
            get {
                return ResourceManager.GetString("CommunicationViewModel_SaveToEEPROMQuestion", resourceCulture);
            }
        }
        
        public static string CommunicationViewModel_Settings {
            get {
                return ResourceManager.GetString("CommunicationViewModel_Settings", resourceCulture);
            }
        }
        
        public static string CommunicationViewModel_Writing {
            get {
                return ResourceManager.GetString("CommunicationViewModel_Writing", resourceCulture);
            }
        }
        
        public static string CurrentValue {
            get {
                return ResourceManager.GetString("CurrentValue", resourceCulture);
            }
        }
        
        public static string DebugMode {
            get {
                return ResourceManager.GetString("DebugMode", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_Address {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_Address", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_AddressHeader {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_AddressHeader", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_BaseType {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_BaseType", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_BitLength {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_BitLength", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_BitOffset {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_BitOffset", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_CurrentFormattedValue {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_CurrentFormattedValue", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_CurrentValue {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_CurrentValue", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_Description {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_Description", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_NoParameters {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_NoParameters", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_Parameter {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_Parameter", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_ParameterName {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_ParameterName", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_ParametersGroups {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_ParametersGroups", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_Refreshing {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_Refreshing", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_SetDefaultValues {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_SetDefaultValues", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_SetDefaultValuesToolTip {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_SetDefaultValuesToolTip", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_SizeInBytes {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_SizeInBytes", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_Tag {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_Tag", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_Value {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_Value", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorView_ValueInModule {
            get {
                return ResourceManager.GetString("DefaultNodeEditorView_ValueInModule", resourceCulture);
            }
        }
        
        public static string DefaultNodeEditorViewModel_SetDefaultValuesQuestion {
            get {
                return ResourceManager.GetString("DefaultNodeEditorViewModel_SetDefaultValuesQuestion", resourceCulture);
            }
        }
        
        public static string DifferencesNotFound {
            get {
                return ResourceManager.GetString("DifferencesNotFound", resourceCulture);
            }
        }
        
        public static string FoundDifferences {
            get {
                return ResourceManager.GetString("FoundDifferences", resourceCulture);
            }
        }
        
        public static string LoadFileSettingsFilter {
            get {
                return ResourceManager.GetString("LoadFileSettingsFilter", resourceCulture);
            }
        }
        
        public static string LogRequest {
            get {
                return ResourceManager.GetString("LogRequest", resourceCulture);
            }
        }
        
        public static string LogResponse {
            get {
                return ResourceManager.GetString("LogResponse", resourceCulture);
            }
        }
        
        public static string LogState {
            get {
                return ResourceManager.GetString("LogState", resourceCulture);
            }
        }
        
        public static string LogStateValueFalse {
            get {
                return ResourceManager.GetString("LogStateValueFalse", resourceCulture);
            }
        }
        
        public static string LogStateValueTrue {
            get {
                return ResourceManager.GetString("LogStateValueTrue", resourceCulture);
            }
        }
        
        public static string MainViewModel_Changing_the_language {
            get {
                return ResourceManager.GetString("MainViewModel_Changing_the_language", resourceCulture);
            }
        }
        
        public static string MainViewModel_For_the_change_to_take_effect__you_must_restart_the_application {
            get {
                return ResourceManager.GetString("MainViewModel_For_the_change_to_take_effect__you_must_restart_the_application", resourceCulture);
            }
        }
        
        public static string MainWindow_About {
            get {
                return ResourceManager.GetString("MainWindow_About", resourceCulture);
            }
        }
        
        public static string MainWindow_CreateNewSettings {
            get {
                return ResourceManager.GetString("MainWindow_CreateNewSettings", resourceCulture);
            }
        }
        
        public static string MainWindow_Debugger {
            get {
                return ResourceManager.GetString("MainWindow_Debugger", resourceCulture);
            }
        }
        
        public static string MainWindow_DebuggerToolTip {
            get {
                return ResourceManager.GetString("MainWindow_DebuggerToolTip", resourceCulture);
            }
        }
        
        public static string MainWindow_FindModules {
            get {
                return ResourceManager.GetString("MainWindow_FindModules", resourceCulture);
            }
        }
        
        public static string MainWindow_FindModulesToolTip {
            get {
                return ResourceManager.GetString("MainWindow_FindModulesToolTip", resourceCulture);
            }
        }
        
        public static string MainWindow_Language {
            get {
                return ResourceManager.GetString("MainWindow_Language", resourceCulture);
            }
        }
        
        public static string MainWindow_OpenSettingsFromFile {
            get {
                return ResourceManager.GetString("MainWindow_OpenSettingsFromFile", resourceCulture);
            }
        }
        
        public static string MainWindow_OpenSettingsFromFileToolTip {
            get {
                return ResourceManager.GetString("MainWindow_OpenSettingsFromFileToolTip", resourceCulture);
            }
        }
        
        public static string MainWindow_ShowLogs {
            get {
                return ResourceManager.GetString("MainWindow_ShowLogs", resourceCulture);
            }
        }
        
        public static string MainWindow_TitleWindow {
            get {
                return ResourceManager.GetString("MainWindow_TitleWindow", resourceCulture);
            }
        }
        
        public static string ModuleDebuggerViewModel_Sample {
            get {
                return ResourceManager.GetString("ModuleDebuggerViewModel_Sample", resourceCulture);
            }
        }
        
        public static string ModuleDebuggerViewModel_Settings {
            get {
                return ResourceManager.GetString("ModuleDebuggerViewModel_Settings", resourceCulture);
            }
        }
        
        public static string ModuleDebuggerViewModel_ValueInModules {
            get {
                return ResourceManager.GetString("ModuleDebuggerViewModel_ValueInModules", resourceCulture);
            }
        }
        
        public static string ModuleLayoutProvidersControl_Modules {
            get {
                return ResourceManager.GetString("ModuleLayoutProvidersControl_Modules", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_addCache {
            get {
                return ResourceManager.GetString("ModuleLayoutView_addCache", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_AddedParameters {
            get {
                return ResourceManager.GetString("ModuleLayoutView_AddedParameters", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_ChangedParameters {
            get {
                return ResourceManager.GetString("ModuleLayoutView_ChangedParameters", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_clearCache {
            get {
                return ResourceManager.GetString("ModuleLayoutView_clearCache", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_CompareSoftware {
            get {
                return ResourceManager.GetString("ModuleLayoutView_CompareSoftware", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_CopyCurrentNode {
            get {
                return ResourceManager.GetString("ModuleLayoutView_CopyCurrentNode", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_CopyCurrentNodeToolTip {
            get {
                return ResourceManager.GetString("ModuleLayoutView_CopyCurrentNodeToolTip", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_CopyWithChildNodes {
            get {
                return ResourceManager.GetString("ModuleLayoutView_CopyWithChildNodes", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_CopyWithChildNodesToolTip {
            get {
                return ResourceManager.GetString("ModuleLayoutView_CopyWithChildNodesToolTip", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_DeletedCommands {
            get {
                return ResourceManager.GetString("ModuleLayoutView_DeletedCommands", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_DeletedParameters {
            get {
                return ResourceManager.GetString("ModuleLayoutView_DeletedParameters", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_FoundMatchesInGroup {
            get {
                return ResourceManager.GetString("ModuleLayoutView_FoundMatchesInGroup", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_Import {
            get {
                return ResourceManager.GetString("ModuleLayoutView_Import", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_NewCommands {
            get {
                return ResourceManager.GetString("ModuleLayoutView_NewCommands", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_Paste {
            get {
                return ResourceManager.GetString("ModuleLayoutView_Paste", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_readCache {
            get {
                return ResourceManager.GetString("ModuleLayoutView_readCache", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_Redo {
            get {
                return ResourceManager.GetString("ModuleLayoutView_Redo", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_Report {
            get {
                return ResourceManager.GetString("ModuleLayoutView_Report", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_ReportToolTip {
            get {
                return ResourceManager.GetString("ModuleLayoutView_ReportToolTip", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_Save {
            get {
                return ResourceManager.GetString("ModuleLayoutView_Save", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_SaveAs {
            get {
                return ResourceManager.GetString("ModuleLayoutView_SaveAs", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_Search {
            get {
                return ResourceManager.GetString("ModuleLayoutView_Search", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_SearchReset {
            get {
                return ResourceManager.GetString("ModuleLayoutView_SearchReset", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_SearchToolTip {
            get {
                return ResourceManager.GetString("ModuleLayoutView_SearchToolTip", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_ShowParamInConfig {
            get {
                return ResourceManager.GetString("ModuleLayoutView_ShowParamInConfig", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_Software {
            get {
                return ResourceManager.GetString("ModuleLayoutView_Software", resourceCulture);
            }
        }
        
        public static string ModuleLayoutView_Undo {
            get {
                return ResourceManager.GetString("ModuleLayoutView_Undo", resourceCulture);
            }
        }
        
        public static string ModuleLayoutViewModel_Found {
            get {
                return ResourceManager.GetString("ModuleLayoutViewModel_Found", resourceCulture);
            }
        }
        
        public static string ModuleLayoutViewModel_Import {
            get {
                return ResourceManager.GetString("ModuleLayoutViewModel_Import", resourceCulture);
            }
        }
        
        public static string ModuleLayoutViewModel_ImportWithoutSaveSettings {
            get {
                return ResourceManager.GetString("ModuleLayoutViewModel_ImportWithoutSaveSettings", resourceCulture);
            }
        }
        
        public static string ModuleLayoutViewModel_MatchesNotFound {
            get {
                return ResourceManager.GetString("ModuleLayoutViewModel_MatchesNotFound", resourceCulture);
            }
        }
        
        public static string ModuleLayoutViewModel_PlaginNotFound {
            get {
                return ResourceManager.GetString("ModuleLayoutViewModel_PlaginNotFound", resourceCulture);
            }
        }
        
        public static string ModuleLayoutViewModel_SaveReportAs {
            get {
                return ResourceManager.GetString("ModuleLayoutViewModel_SaveReportAs", resourceCulture);
            }
        }
        
        public static string ModuleLayoutViewModel_SettingsSaved {
            get {
                return ResourceManager.GetString("ModuleLayoutViewModel_SettingsSaved", resourceCulture);
            }
        }
        
        public static string ModuleScannersView_Cancel {
            get {
                return ResourceManager.GetString("ModuleScannersView_Cancel", resourceCulture);
            }
        }
        
        public static string ModuleScannersView_Connect {
            get {
                return ResourceManager.GetString("ModuleScannersView_Connect", resourceCulture);
            }
        }
        
        public static string ModuleScannersView_ModulesNotFound {
            get {
                return ResourceManager.GetString("ModuleScannersView_ModulesNotFound", resourceCulture);
            }
        }
        
        public static string ModuleScannersView_Scanning {
            get {
                return ResourceManager.GetString("ModuleScannersView_Scanning", resourceCulture);
            }
        }
        
        public static string ModuleValue {
            get {
                return ResourceManager.GetString("ModuleValue", resourceCulture);
            }
        }
        
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        public static string OtherParameters {
            get {
                return ResourceManager.GetString("OtherParameters", resourceCulture);
            }
        }
        
        public static string PluginNotFound {
            get {
                return ResourceManager.GetString("PluginNotFound", resourceCulture);
            }
        }
        
        public static string RecentConfigurationsView_EmptyList {
            get {
                return ResourceManager.GetString("RecentConfigurationsView_EmptyList", resourceCulture);
            }
        }
        
        public static string RecentConfigurationsView_LastFileSettings {
            get {
                return ResourceManager.GetString("RecentConfigurationsView_LastFileSettings", resourceCulture);
            }
        }
        
        public static string ReportDialogView_GenerateReport {
            get {
                return ResourceManager.GetString("ReportDialogView_GenerateReport", resourceCulture);
            }
        }
        
        public static string ReportDialogView_GenerateReportProccess {
            get {
                return ResourceManager.GetString("ReportDialogView_GenerateReportProccess", resourceCulture);
            }
        }
        
        public static string ReportDialogView_ReportGroups {
            get {
                return ResourceManager.GetString("ReportDialogView_ReportGroups", resourceCulture);
            }
        }
        
        public static string ReportDialogView_ReportSettings {
            get {
                return ResourceManager.GetString("ReportDialogView_ReportSettings", resourceCulture);
            }
        }
        
        public static string ResetValue {
            get {
                return ResourceManager.GetString("ResetValue", resourceCulture);
            }
        }
        
        public static string SamplingSavingGroupsView_Comment {
            get {
                return ResourceManager.GetString("SamplingSavingGroupsView_Comment", resourceCulture);
            }
        }
        
        public static string SamplingSavingGroupsView_Groups {
            get {
                return ResourceManager.GetString("SamplingSavingGroupsView_Groups", resourceCulture);
            }
        }
        
        public static string SaveFileSettingsFilter {
            get {
                return ResourceManager.GetString("SaveFileSettingsFilter", resourceCulture);
            }
        }
        
        public static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }
        
        public static string SignatureIsNotValidMessage {
            get {
                return ResourceManager.GetString("SignatureIsNotValidMessage", resourceCulture);
            }
        }
        
        public static string SignatureIsNotValidQuestion {
            get {
                return ResourceManager.GetString("SignatureIsNotValidQuestion", resourceCulture);
            }
        }
        
        public static string SimpleCellEditorViewModel_NoValue {
            get {
                return ResourceManager.GetString("SimpleCellEditorViewModel_NoValue", resourceCulture);
            }
        }
        
        public static string TabModuleConfigurationView_ShowWindow {
            get {
                return ResourceManager.GetString("TabModuleConfigurationView_ShowWindow", resourceCulture);
            }
        }
        
        public static string TabModuleConfigurationViewModel_SaveChangesInFile {
            get {
                return ResourceManager.GetString("TabModuleConfigurationViewModel_SaveChangesInFile", resourceCulture);
            }
        }
        
        public static string TabModuleConfigurationViewModel_SaveSettingsInFile {
            get {
                return ResourceManager.GetString("TabModuleConfigurationViewModel_SaveSettingsInFile", resourceCulture);
            }
        }
        
        public static string TabsPanelView_EditorsOrienation {
            get {
                return ResourceManager.GetString("TabsPanelView_EditorsOrienation", resourceCulture);
            }
        }
        
        public static string TabsPanelViewModel_Horizontal {
            get {
                return ResourceManager.GetString("TabsPanelViewModel_Horizontal", resourceCulture);
            }
        }
        
        public static string TabsPanelViewModel_Vertical {
            get {
                return ResourceManager.GetString("TabsPanelViewModel_Vertical", resourceCulture);
            }
        }
        
        public static string UnknownModule {
            get {
                return ResourceManager.GetString("UnknownModule", resourceCulture);
            }
        }
        
        public static string UnselectAll {
            get {
                return ResourceManager.GetString("UnselectAll", resourceCulture);
            }
        }
        
        public static string XmlConfigurationsStorage_ErrorSaveSetting {
            get {
                return ResourceManager.GetString("XmlConfigurationsStorage_ErrorSaveSetting", resourceCulture);
            }
        }
        
        public static string XmlConfigurationsStorage_FileIsNotBeOpen {
            get {
                return ResourceManager.GetString("XmlConfigurationsStorage_FileIsNotBeOpen", resourceCulture);
            }
        }
        
        public static string XmlConfigurationsStorage_FileIsNotImport {
            get {
                return ResourceManager.GetString("XmlConfigurationsStorage_FileIsNotImport", resourceCulture);
            }
        }
        
        public static string XmlConfigurationsStorage_FileIsNotMC {
            get {
                return ResourceManager.GetString("XmlConfigurationsStorage_FileIsNotMC", resourceCulture);
            }
        }
        
        public static string XmlConfigurationsStorage_FileNotExist {
            get {
                return ResourceManager.GetString("XmlConfigurationsStorage_FileNotExist", resourceCulture);
            }
        }
        
        public static string XmlConfigurationsStorage_LoadParameters {
            get {
                return ResourceManager.GetString("XmlConfigurationsStorage_LoadParameters", resourceCulture);
            }
        }
        
        public static string XmlConfigurationsStorage_NotExistOldConfig {
            get {
                return ResourceManager.GetString("XmlConfigurationsStorage_NotExistOldConfig", resourceCulture);
            }
        }
        
        public static string XmlConfigurationsStorage_NotFoundConfig {
            get {
                return ResourceManager.GetString("XmlConfigurationsStorage_NotFoundConfig", resourceCulture);
            }
        }
        
        public static string XmlConfigurationsStorage_OpeningFilesSetting {
            get {
                return ResourceManager.GetString("XmlConfigurationsStorage_OpeningFilesSetting", resourceCulture);
            }
        }
        
        public static string XmlConfigurationsStorage_ParamWithTagNotExist {
            get {
                return ResourceManager.GetString("XmlConfigurationsStorage_ParamWithTagNotExist", resourceCulture);
            }
        }
        
        public static string XmlConfigurationsStorage_SaveParameters {
            get {
                return ResourceManager.GetString("XmlConfigurationsStorage_SaveParameters", resourceCulture);
            }
        }
        
        public static string XmlConfigurationsStorage_SaveSetting {
            get {
                return ResourceManager.GetString("XmlConfigurationsStorage_SaveSetting", resourceCulture);
            }
        }
        
        public static string XmlConfigurationsStorage_ValueIsNotLoad {
            get {
                return ResourceManager.GetString("XmlConfigurationsStorage_ValueIsNotLoad", resourceCulture);
            }
        }
        
        public static string XmlVersion {
            get {
                return ResourceManager.GetString("XmlVersion", resourceCulture);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
