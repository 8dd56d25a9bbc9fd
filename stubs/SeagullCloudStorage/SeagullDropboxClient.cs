// Stand-in for Seagull.CloudStorage.SeagullDropboxClient (the Dropbox client; the service can't be had): hands on to
// the SecureBlackbox Dropbox storage stand-in over the account's local folder (see LocalAccountFolder).
using SBDataStorage;
using SBDropboxDataStorage;

namespace Seagull.CloudStorage
{
    public class SeagullDropboxClient
    {
        private TElDropboxDataStorage _storage;

        public string AccountName { get; set; }

        /// <summary>No encryption of the stored data.</summary>
        public TElDataStorageSecurityHandler SecurityHandler
        {
            get { return null; }
        }

        private TElDropboxDataStorage Storage
        {
            get
            {
                string root = LocalAccountFolder.Get("dropbox", AccountName);
                if (_storage == null || _storage.RootFolder != root) _storage = new TElDropboxDataStorage(root);
                return _storage;
            }
        }

        public static string GetAccountNameFromUriString(string uri)
        {
            return LocalAccountFolder.AccountName(uri);
        }

        public bool ObjectExists(string path) { return Storage.ObjectExists(path); }
        public bool FolderExists(string path) { return Storage.FolderExists(path); }
        public TElDropboxDataStorageObject AcquireObject(string path) { return Storage.AcquireObject(path); }
        public TElDropboxDataStorageFile CreateObject(string path) { return Storage.CreateObject(path); }
        public TElDropboxDataStorageFolder CreateFolder(string path) { return Storage.CreateFolder(path); }
        public void DeleteObject(string path) { Storage.DeleteObject(path); }
        public void List(string path, TElDataStorageObjectList list) { Storage.List(path, list); }

        /// <summary>The local objects read their properties live: nothing to refresh.</summary>
        public void RefreshObject(TElCustomDataStorageObject obj)
        {
        }

        public void ReleaseObject(ref TElCustomDataStorageObject obj)
        {
            obj = null;
        }
    }
}
