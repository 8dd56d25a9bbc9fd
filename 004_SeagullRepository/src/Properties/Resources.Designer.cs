namespace Seagull.Repository.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Seagull.Repository.Properties.Resources", typeof(Resources).Assembly);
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
        
        internal static string Librarian_File_NewFileStateName {
            get {
                return ResourceManager.GetString("Librarian_File_NewFileStateName", resourceCulture);
            }
        }
        
        internal static string Msg_AmazonS3_CannotCopyToDifferentRegion {
            get {
                return ResourceManager.GetString("Msg_AmazonS3_CannotCopyToDifferentRegion", resourceCulture);
            }
        }
        
        internal static string Msg_AmazonS3_CannotDeleteRootFolder {
            get {
                return ResourceManager.GetString("Msg_AmazonS3_CannotDeleteRootFolder", resourceCulture);
            }
        }
        
        internal static string Msg_AmazonS3_DestinationBelongsToDifferentAccount {
            get {
                return ResourceManager.GetString("Msg_AmazonS3_DestinationBelongsToDifferentAccount", resourceCulture);
            }
        }
        
        internal static string Msg_AmazonS3_NoBucketDefined {
            get {
                return ResourceManager.GetString("Msg_AmazonS3_NoBucketDefined", resourceCulture);
            }
        }
        
        internal static string Msg_Dropbox_NoServiceAvailable {
            get {
                return ResourceManager.GetString("Msg_Dropbox_NoServiceAvailable", resourceCulture);
            }
        }
        
        internal static string Msg_DropboxAccount_NeedAuthorization {
            get {
                return ResourceManager.GetString("Msg_DropboxAccount_NeedAuthorization", resourceCulture);
            }
        }
        
        internal static string Msg_DropboxAccount_NoAccountName {
            get {
                return ResourceManager.GetString("Msg_DropboxAccount_NoAccountName", resourceCulture);
            }
        }
        
        internal static string Msg_DropboxAccount_NotFound {
            get {
                return ResourceManager.GetString("Msg_DropboxAccount_NotFound", resourceCulture);
            }
        }
        
        internal static string Msg_FilePath_Invalid {
            get {
                return ResourceManager.GetString("Msg_FilePath_Invalid", resourceCulture);
            }
        }
        
        internal static string Msg_FilePatternFailed {
            get {
                return ResourceManager.GetString("Msg_FilePatternFailed", resourceCulture);
            }
        }
        
        internal static string Msg_FileSystem_CannotRenameDifferentFolders {
            get {
                return ResourceManager.GetString("Msg_FileSystem_CannotRenameDifferentFolders", resourceCulture);
            }
        }
        
        internal static string Msg_FileSystem_FileExists {
            get {
                return ResourceManager.GetString("Msg_FileSystem_FileExists", resourceCulture);
            }
        }
        
        internal static string Msg_FileSystem_FileNotFound {
            get {
                return ResourceManager.GetString("Msg_FileSystem_FileNotFound", resourceCulture);
            }
        }
        
        internal static string Msg_FolderPath_Invalid {
            get {
                return ResourceManager.GetString("Msg_FolderPath_Invalid", resourceCulture);
            }
        }
        
        internal static string Msg_FTP_DifferentAuthority {
            get {
                return ResourceManager.GetString("Msg_FTP_DifferentAuthority", resourceCulture);
            }
        }
        
        internal static string Msg_FTP_InconsistentPort {
            get {
                return ResourceManager.GetString("Msg_FTP_InconsistentPort", resourceCulture);
            }
        }
        
        internal static string Msg_FTP_InvalidPath {
            get {
                return ResourceManager.GetString("Msg_FTP_InvalidPath", resourceCulture);
            }
        }
        
        internal static string Msg_FTP_ServerNotResponding {
            get {
                return ResourceManager.GetString("Msg_FTP_ServerNotResponding", resourceCulture);
            }
        }
        
        internal static string Msg_Librarian_CannotCopyInvalidPath {
            get {
                return ResourceManager.GetString("Msg_Librarian_CannotCopyInvalidPath", resourceCulture);
            }
        }
        
        internal static string Msg_Librarian_CannotCopyToLinkedFile {
            get {
                return ResourceManager.GetString("Msg_Librarian_CannotCopyToLinkedFile", resourceCulture);
            }
        }
        
        internal static string Msg_Librarian_CannotDeleteFile_NoWritePermission {
            get {
                return ResourceManager.GetString("Msg_Librarian_CannotDeleteFile_NoWritePermission", resourceCulture);
            }
        }
        
        internal static string Msg_Librarian_CannotMoveInvalidPath {
            get {
                return ResourceManager.GetString("Msg_Librarian_CannotMoveInvalidPath", resourceCulture);
            }
        }
        
        internal static string Msg_Librarian_CannotMoveToLinkedFile {
            get {
                return ResourceManager.GetString("Msg_Librarian_CannotMoveToLinkedFile", resourceCulture);
            }
        }
        
        internal static string Msg_Librarian_CannotRenameInvalidPath {
            get {
                return ResourceManager.GetString("Msg_Librarian_CannotRenameInvalidPath", resourceCulture);
            }
        }
        
        internal static string Msg_Librarian_CannotRenameLinkedFile {
            get {
                return ResourceManager.GetString("Msg_Librarian_CannotRenameLinkedFile", resourceCulture);
            }
        }
        
        internal static string Msg_Librarian_CannotUndeleteFile {
            get {
                return ResourceManager.GetString("Msg_Librarian_CannotUndeleteFile", resourceCulture);
            }
        }
        
        internal static string Msg_Librarian_CannotUndeleteFile_NotDeletedFile {
            get {
                return ResourceManager.GetString("Msg_Librarian_CannotUndeleteFile_NotDeletedFile", resourceCulture);
            }
        }
        
        internal static string Msg_Librarian_CannotUndeleteFile_NoWritePermission {
            get {
                return ResourceManager.GetString("Msg_Librarian_CannotUndeleteFile_NoWritePermission", resourceCulture);
            }
        }
        
        internal static string Msg_Librarian_CannotWriteFile {
            get {
                return ResourceManager.GetString("Msg_Librarian_CannotWriteFile", resourceCulture);
            }
        }
        
        internal static string Msg_PropertyNotSupportedInFileSystem {
            get {
                return ResourceManager.GetString("Msg_PropertyNotSupportedInFileSystem", resourceCulture);
            }
        }
        
        internal static string Msg_Repository_DestinationNull {
            get {
                return ResourceManager.GetString("Msg_Repository_DestinationNull", resourceCulture);
            }
        }
        
        internal static string Msg_Repository_DirectoryNotFound {
            get {
                return ResourceManager.GetString("Msg_Repository_DirectoryNotFound", resourceCulture);
            }
        }
        
        internal static string Msg_Repository_ErrorCreatingFolder {
            get {
                return ResourceManager.GetString("Msg_Repository_ErrorCreatingFolder", resourceCulture);
            }
        }
        
        internal static string Msg_Repository_FileDeletionFailure {
            get {
                return ResourceManager.GetString("Msg_Repository_FileDeletionFailure", resourceCulture);
            }
        }
        
        internal static string Msg_Repository_FolderContainsObjects {
            get {
                return ResourceManager.GetString("Msg_Repository_FolderContainsObjects", resourceCulture);
            }
        }
        
        internal static string Msg_Repository_FolderExists {
            get {
                return ResourceManager.GetString("Msg_Repository_FolderExists", resourceCulture);
            }
        }
        
        internal static string Msg_Repository_FolderNotFound {
            get {
                return ResourceManager.GetString("Msg_Repository_FolderNotFound", resourceCulture);
            }
        }
        
        internal static string MSG_Repository_Watcher_CannotChangePath {
            get {
                return ResourceManager.GetString("MSG_Repository_Watcher_CannotChangePath", resourceCulture);
            }
        }
        
        internal static string Msg_Repository_Watcher_PathNullOrEmpty {
            get {
                return ResourceManager.GetString("Msg_Repository_Watcher_PathNullOrEmpty", resourceCulture);
            }
        }
        
        internal static string Msg_SFTP_CouldNotConnect {
            get {
                return ResourceManager.GetString("Msg_SFTP_CouldNotConnect", resourceCulture);
            }
        }
        
        internal static string Msg_SFTP_EmptyUserNameOrPublicKey {
            get {
                return ResourceManager.GetString("Msg_SFTP_EmptyUserNameOrPublicKey", resourceCulture);
            }
        }
        
        internal static string Msg_SFTP_ErrorLoadingPublicKey {
            get {
                return ResourceManager.GetString("Msg_SFTP_ErrorLoadingPublicKey", resourceCulture);
            }
        }
        
        internal static string Msg_TargetFS_Mismatch {
            get {
                return ResourceManager.GetString("Msg_TargetFS_Mismatch", resourceCulture);
            }
        }
        
        internal static string Msg_UnknownCloudAccount {
            get {
                return ResourceManager.GetString("Msg_UnknownCloudAccount", resourceCulture);
            }
        }
        
        internal static string Msg_VariableFileSystem_NotImplemented {
            get {
                return ResourceManager.GetString("Msg_VariableFileSystem_NotImplemented", resourceCulture);
            }
        }
        
        internal static string Msg_VariableFileSystem_ReferenceNotFound {
            get {
                return ResourceManager.GetString("Msg_VariableFileSystem_ReferenceNotFound", resourceCulture);
            }
        }
    }
}
