#pragma warning disable 1591

namespace Seagull.Security.Properties {
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        internal Resources() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Seagull.Security.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        internal static string _Action {
            get {
                return ResourceManager.GetString("_Action", resourceCulture);
            }
        }
        internal static string _ActivationWizard {
            get {
                return ResourceManager.GetString("_ActivationWizard", resourceCulture);
            }
        }
        internal static string _AdminConsole {
            get {
                return ResourceManager.GetString("_AdminConsole", resourceCulture);
            }
        }
        internal static string _Administer {
            get {
                return ResourceManager.GetString("_Administer", resourceCulture);
            }
        }
        internal static string _Allowed {
            get {
                return ResourceManager.GetString("_Allowed", resourceCulture);
            }
        }
        internal static string _BarTender {
            get {
                return ResourceManager.GetString("_BarTender", resourceCulture);
            }
        }
        internal static string _BatchMaker {
            get {
                return ResourceManager.GetString("_BatchMaker", resourceCulture);
            }
        }
        internal static string _ExportView {
            get {
                return ResourceManager.GetString("_ExportView", resourceCulture);
            }
        }
        internal static string _HistoryExplorer {
            get {
                return ResourceManager.GetString("_HistoryExplorer", resourceCulture);
            }
        }
        internal static string _IntegrationBuilder {
            get {
                return ResourceManager.GetString("_IntegrationBuilder", resourceCulture);
            }
        }
        internal static string _LicenseServer {
            get {
                return ResourceManager.GetString("_LicenseServer", resourceCulture);
            }
        }
        internal static string _ModifyTaskLists {
            get {
                return ResourceManager.GetString("_ModifyTaskLists", resourceCulture);
            }
        }
        internal static string _PrinterMaestro {
            get {
                return ResourceManager.GetString("_PrinterMaestro", resourceCulture);
            }
        }
        internal static string _Reprint {
            get {
                return ResourceManager.GetString("_Reprint", resourceCulture);
            }
        }
        internal static string _ReprintConsole {
            get {
                return ResourceManager.GetString("_ReprintConsole", resourceCulture);
            }
        }
        internal static string _Run {
            get {
                return ResourceManager.GetString("_Run", resourceCulture);
            }
        }
        internal static string _RunPublishedTaskLists {
            get {
                return ResourceManager.GetString("_RunPublishedTaskLists", resourceCulture);
            }
        }
        internal static string _RunUnpublishedTaskLists {
            get {
                return ResourceManager.GetString("_RunUnpublishedTaskLists", resourceCulture);
            }
        }
        internal static string _SystemDatabaseSetup {
            get {
                return ResourceManager.GetString("_SystemDatabaseSetup", resourceCulture);
            }
        }
        internal static string Abort_Hotkeyed {
            get {
                return ResourceManager.GetString("Abort_Hotkeyed", resourceCulture);
            }
        }
        internal static string AdminConsole_AdministerCloudStorage {
            get {
                return ResourceManager.GetString("AdminConsole_AdministerCloudStorage", resourceCulture);
            }
        }
        internal static string AdminConsole_AdministerDbSettings {
            get {
                return ResourceManager.GetString("AdminConsole_AdministerDbSettings", resourceCulture);
            }
        }
        internal static string AdminConsole_AdministerIntegrations {
            get {
                return ResourceManager.GetString("AdminConsole_AdministerIntegrations", resourceCulture);
            }
        }
        internal static string AdminConsole_AdministerSecurity {
            get {
                return ResourceManager.GetString("AdminConsole_AdministerSecurity", resourceCulture);
            }
        }
        internal static string AdminConsole_AdministerSystemDb {
            get {
                return ResourceManager.GetString("AdminConsole_AdministerSystemDb", resourceCulture);
            }
        }
        internal static string BarTender_ModifyDatabaseSetup {
            get {
                return ResourceManager.GetString("BarTender_ModifyDatabaseSetup", resourceCulture);
            }
        }
        internal static string BarTender_ModifyGlobalDataFields {
            get {
                return ResourceManager.GetString("BarTender_ModifyGlobalDataFields", resourceCulture);
            }
        }
        internal static string BarTender_ModifyLabelDesign {
            get {
                return ResourceManager.GetString("BarTender_ModifyLabelDesign", resourceCulture);
            }
        }
        internal static string BarTender_ModifyPageSetup {
            get {
                return ResourceManager.GetString("BarTender_ModifyPageSetup", resourceCulture);
            }
        }
        internal static string BarTender_ModifyPrintDialogOptions {
            get {
                return ResourceManager.GetString("BarTender_ModifyPrintDialogOptions", resourceCulture);
            }
        }
        internal static string BarTender_PrintPublishedBatchFiles {
            get {
                return ResourceManager.GetString("BarTender_PrintPublishedBatchFiles", resourceCulture);
            }
        }
        internal static string BarTender_PrintPublishedLabelFormats {
            get {
                return ResourceManager.GetString("BarTender_PrintPublishedLabelFormats", resourceCulture);
            }
        }
        internal static string BarTender_PrintUnpublishedBatchFiles {
            get {
                return ResourceManager.GetString("BarTender_PrintUnpublishedBatchFiles", resourceCulture);
            }
        }
        internal static string BarTender_PrintUnpublishedLabelFormats {
            get {
                return ResourceManager.GetString("BarTender_PrintUnpublishedLabelFormats", resourceCulture);
            }
        }
        internal static string BarTender_RunBtXMLScript {
            get {
                return ResourceManager.GetString("BarTender_RunBtXMLScript", resourceCulture);
            }
        }
        internal static string BarTender_SaveFormat {
            get {
                return ResourceManager.GetString("BarTender_SaveFormat", resourceCulture);
            }
        }
        internal static string BarTender_SaveFormatAs {
            get {
                return ResourceManager.GetString("BarTender_SaveFormatAs", resourceCulture);
            }
        }
        internal static string BarTender_SetLabelFormatPasswords {
            get {
                return ResourceManager.GetString("BarTender_SetLabelFormatPasswords", resourceCulture);
            }
        }
        internal static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        internal static string ChangeFileState {
            get {
                return ResourceManager.GetString("ChangeFileState", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap CopyButton {
            get {
                object obj = ResourceManager.GetObject("CopyButton", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static string Credentials_Error {
            get {
                return ResourceManager.GetString("Credentials_Error", resourceCulture);
            }
        }
        internal static string DatabaseBssConnectFail {
            get {
                return ResourceManager.GetString("DatabaseBssConnectFail", resourceCulture);
            }
        }
        internal static string DatabaseCantConnect {
            get {
                return ResourceManager.GetString("DatabaseCantConnect", resourceCulture);
            }
        }
        internal static string DatabaseCantConnect1 {
            get {
                return ResourceManager.GetString("DatabaseCantConnect1", resourceCulture);
            }
        }
        internal static string DatabaseSettingsCreate {
            get {
                return ResourceManager.GetString("DatabaseSettingsCreate", resourceCulture);
            }
        }
        internal static string DatabaseSettingsCreate1 {
            get {
                return ResourceManager.GetString("DatabaseSettingsCreate1", resourceCulture);
            }
        }
        internal static string DatabaseSettingsLoadFailed {
            get {
                return ResourceManager.GetString("DatabaseSettingsLoadFailed", resourceCulture);
            }
        }
        internal static string DatabaseSettingsLoadFailed1 {
            get {
                return ResourceManager.GetString("DatabaseSettingsLoadFailed1", resourceCulture);
            }
        }
        internal static string DatabaseSettingsNotConfigured {
            get {
                return ResourceManager.GetString("DatabaseSettingsNotConfigured", resourceCulture);
            }
        }
        internal static string DatabaseSettingsNotConfigured1 {
            get {
                return ResourceManager.GetString("DatabaseSettingsNotConfigured1", resourceCulture);
            }
        }
        internal static string DatabaseSettingsPrompt {
            get {
                return ResourceManager.GetString("DatabaseSettingsPrompt", resourceCulture);
            }
        }
        internal static string DatabaseSettingsPrompt1 {
            get {
                return ResourceManager.GetString("DatabaseSettingsPrompt1", resourceCulture);
            }
        }
        internal static string DelayMessage {
            get {
                return ResourceManager.GetString("DelayMessage", resourceCulture);
            }
        }
        internal static string DelayTitle {
            get {
                return ResourceManager.GetString("DelayTitle", resourceCulture);
            }
        }
        internal static string DeleteEncryptionKey {
            get {
                return ResourceManager.GetString("DeleteEncryptionKey", resourceCulture);
            }
        }
        internal static string DeleteEncryptionKeyWarning {
            get {
                return ResourceManager.GetString("DeleteEncryptionKeyWarning", resourceCulture);
            }
        }
        internal static string DigitalSignature_Caption {
            get {
                return ResourceManager.GetString("DigitalSignature_Caption", resourceCulture);
            }
        }
        internal static string DigitalSignature_Title {
            get {
                return ResourceManager.GetString("DigitalSignature_Title", resourceCulture);
            }
        }
        internal static string DigitalSignatureReadonly_Caption {
            get {
                return ResourceManager.GetString("DigitalSignatureReadonly_Caption", resourceCulture);
            }
        }
        internal static string DigitalSignatureReadonly_Title {
            get {
                return ResourceManager.GetString("DigitalSignatureReadonly_Title", resourceCulture);
            }
        }
        internal static string DigitalSignatureRequired_MultipleActions {
            get {
                return ResourceManager.GetString("DigitalSignatureRequired_MultipleActions", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap error_hires {
            get {
                object obj = ResourceManager.GetObject("error_hires", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static string Error1385 {
            get {
                return ResourceManager.GetString("Error1385", resourceCulture);
            }
        }
        internal static string ErrorEncryption {
            get {
                return ResourceManager.GetString("ErrorEncryption", resourceCulture);
            }
        }
        internal static string ErrorEncryption1 {
            get {
                return ResourceManager.GetString("ErrorEncryption1", resourceCulture);
            }
        }
        internal static string ErrorInvalidFormat {
            get {
                return ResourceManager.GetString("ErrorInvalidFormat", resourceCulture);
            }
        }
        internal static string ErrorLocalSelected {
            get {
                return ResourceManager.GetString("ErrorLocalSelected", resourceCulture);
            }
        }
        internal static string ErrorNotRegistered {
            get {
                return ResourceManager.GetString("ErrorNotRegistered", resourceCulture);
            }
        }
        internal static string ErrorSaveFailed {
            get {
                return ResourceManager.GetString("ErrorSaveFailed", resourceCulture);
            }
        }
        internal static string ErrorSaveFailed1 {
            get {
                return ResourceManager.GetString("ErrorSaveFailed1", resourceCulture);
            }
        }
        internal static string FileStates {
            get {
                return ResourceManager.GetString("FileStates", resourceCulture);
            }
        }
        internal static string Ignore_Hotkeyed {
            get {
                return ResourceManager.GetString("Ignore_Hotkeyed", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap Information_hires {
            get {
                object obj = ResourceManager.GetObject("Information_hires", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static string Librarian_EditComments {
            get {
                return ResourceManager.GetString("Librarian_EditComments", resourceCulture);
            }
        }
        internal static string Librarian_EditFiles {
            get {
                return ResourceManager.GetString("Librarian_EditFiles", resourceCulture);
            }
        }
        internal static string Librarian_FullFileControl {
            get {
                return ResourceManager.GetString("Librarian_FullFileControl", resourceCulture);
            }
        }
        internal static string Librarian_OpenPublishedFiles {
            get {
                return ResourceManager.GetString("Librarian_OpenPublishedFiles", resourceCulture);
            }
        }
        internal static string LoggingOverride_Caption {
            get {
                return ResourceManager.GetString("LoggingOverride_Caption", resourceCulture);
            }
        }
        internal static string LoggingOverride_Title {
            get {
                return ResourceManager.GetString("LoggingOverride_Title", resourceCulture);
            }
        }
        internal static string LoggingOverrideDigitalSig_Caption {
            get {
                return ResourceManager.GetString("LoggingOverrideDigitalSig_Caption", resourceCulture);
            }
        }
        internal static string LoggingOverrideDigitalSig_MultipleActions_Caption {
            get {
                return ResourceManager.GetString("LoggingOverrideDigitalSig_MultipleActions_Caption", resourceCulture);
            }
        }
        internal static string LoggingOverrideDigitalSig_Title {
            get {
                return ResourceManager.GetString("LoggingOverrideDigitalSig_Title", resourceCulture);
            }
        }
        internal static string Message {
            get {
                return ResourceManager.GetString("Message", resourceCulture);
            }
        }
        internal static string No_Hotkeyed {
            get {
                return ResourceManager.GetString("No_Hotkeyed", resourceCulture);
            }
        }
        internal static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        internal static string PermissionDenied {
            get {
                return ResourceManager.GetString("PermissionDenied", resourceCulture);
            }
        }
        internal static string PrinterMaestro_ModifyInventoryItems {
            get {
                return ResourceManager.GetString("PrinterMaestro_ModifyInventoryItems", resourceCulture);
            }
        }
        internal static string PrinterMaestro_ModifyItemUsageinPrinter {
            get {
                return ResourceManager.GetString("PrinterMaestro_ModifyItemUsageinPrinter", resourceCulture);
            }
        }
        internal static string PrinterMaestro_ModifyStoreRoomStockLevels {
            get {
                return ResourceManager.GetString("PrinterMaestro_ModifyStoreRoomStockLevels", resourceCulture);
            }
        }
        internal static string PrintStation_ExitFullScreen {
            get {
                return ResourceManager.GetString("PrintStation_ExitFullScreen", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap Question_hires {
            get {
                object obj = ResourceManager.GetObject("Question_hires", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static string Retry_Hotkeyed {
            get {
                return ResourceManager.GetString("Retry_Hotkeyed", resourceCulture);
            }
        }
        internal static string SecurityCenterName {
            get {
                return ResourceManager.GetString("SecurityCenterName", resourceCulture);
            }
        }
        internal static string SharedFileCreate {
            get {
                return ResourceManager.GetString("SharedFileCreate", resourceCulture);
            }
        }
        internal static string SharedFileCreateFail {
            get {
                return ResourceManager.GetString("SharedFileCreateFail", resourceCulture);
            }
        }
        internal static string SharedFileInvalidName {
            get {
                return ResourceManager.GetString("SharedFileInvalidName", resourceCulture);
            }
        }
        internal static string SharedFileLoadFailed {
            get {
                return ResourceManager.GetString("SharedFileLoadFailed", resourceCulture);
            }
        }
        internal static string SharedFilePrompt {
            get {
                return ResourceManager.GetString("SharedFilePrompt", resourceCulture);
            }
        }
        internal static string Validation_error {
            get {
                return ResourceManager.GetString("Validation_error", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap Warning_hires {
            get {
                object obj = ResourceManager.GetObject("Warning_hires", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static string WarningLoadFailed {
            get {
                return ResourceManager.GetString("WarningLoadFailed", resourceCulture);
            }
        }
        internal static string WarningLoadFailedLocal {
            get {
                return ResourceManager.GetString("WarningLoadFailedLocal", resourceCulture);
            }
        }
        internal static string Yes_Hotkeyed {
            get {
                return ResourceManager.GetString("Yes_Hotkeyed", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
