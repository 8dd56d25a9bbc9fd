namespace Seagull.Security
{
    using System.IO;

    /// <summary>
    /// Keeps the security settings document, reading it again when the local settings file changes, and at a poll
    /// when the settings come from the database or a shared file (which change without the local file).
    /// </summary>
    internal class SecurityDocCache
    {
        private readonly StorageManager _storage;
        private readonly object _lock = new object();
        private FileSystemWatcher _watcher;
        private SecurityXmlDoc _document;
        private volatile RefreshCondition _refresh = RefreshCondition.Always;

        public SecurityDocCache(StorageManager storage)
        {
            _storage = storage;
        }

        public SecurityXmlDoc GetUpdatedDocument(ref bool updated)
        {
            lock (_lock) {
                if (_watcher == null) {
                    try {
                        _watcher = _storage.GetLocalFileUpdateWatcher();
                        _watcher.Changed += (sender, e) => _refresh = RefreshCondition.Always;
                    }
                    catch {
                        // the local folder can't be watched: read the settings at every request
                    }
                }
                if (_document == null || _refresh == RefreshCondition.Always || _watcher == null) {
                    _refresh = RefreshCondition.OnFileChanged;
                    _document = _storage.GetSecurityXmlDocument();
                    updated = true;
                }
                return _document;
            }
        }

        public void PollDatabase()
        {
            SecurityXmlDoc document = _document;
            if (SystemDatabase.Configured ||
                    document != null && document.SecurityStorage.Method == SecurityStorageElement.MethodOption.File)
                _refresh = RefreshCondition.Always;
        }
    }
}
