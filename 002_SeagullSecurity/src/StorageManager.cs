/*
 * Reads and writes the security settings XML. The settings can live in a shared file, in the
 * system database or only in a local file, with local copies kept under "Seagull Security" in the
 * common application data folder. Save writes the document to its configured store plus the
 * matching local copies. GetSecurityXmlDocument picks the document to use from the database, the
 * local file and then the shared file, falling back to caches or to a deny-all document. A named
 * mutex taken through AutoMutex serializes file access across processes, and local writes that
 * fail the normal way are retried under impersonation.
 */
namespace Seagull.Security
{
    #region Usings
    using System;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    #endregion

    internal class StorageManager
    {
        #region Private Members
        private const string PUA = "$BarTender_Security$";
        private const string GUID = "{EC998295-139D-4e56-A929-F768E7453DC4}";
        private string _localFolder;
        private string _localFile;
        private string _dbFileCache;
        private string _sharedFileCache;
        /// <summary>
        /// Machine-wide named mutex guarding the local and shared XML files; every instance and
        /// process opens the same one.
        /// </summary>
        private Mutex _xmlFile_mutex;
        private class AutoMutex : IDisposable
        {
            private bool _disposed;
            private Mutex mutex;
            /// <summary>
            /// An AbandonedMutexException still leaves the mutex owned by this thread, so it is
            /// ignored and the wait counts as acquired.
            /// </summary>
            public AutoMutex(Mutex obj) { mutex = obj; try { mutex.WaitOne(); } catch (AbandonedMutexException) { } }
            ~AutoMutex() { Dispose(); }
            /// <summary>
            /// _disposed ensures the mutex is released only once, and SuppressFinalize keeps the
            /// finalizer from releasing it again.
            /// </summary>
            public void Dispose() { if (!_disposed) { _disposed = true; (mutex as Mutex).ReleaseMutex(); GC.SuppressFinalize(this); } }
        };
        private class ImpersonateBTSecurityUser : AutoImpersonate
        {
            public ImpersonateBTSecurityUser()
                : base(PUA, GUID, ".")
            {
            }
        };
        #endregion

        #region Constructor(s)
        public StorageManager()
        {
            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            // Everyone gets full control so processes running under different accounts can all
            // open the same named mutex.
            MutexAccessRule rule = new MutexAccessRule(
                sid,
                MutexRights.FullControl,
                AccessControlType.Allow);
            MutexSecurity security = new MutexSecurity();
            security.AddAccessRule(rule);
            bool mutexExisted;
            _xmlFile_mutex = new Mutex(false, "Seagull.Security.StorageManager", out mutexExisted, security);
            var commonDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Ends with a separator so file names can be appended by plain concatenation, as the
            // watcher, path check and local loader do.
            _localFolder = commonDataPath + Path.DirectorySeparatorChar + "Seagull Security" + Path.DirectorySeparatorChar;
            _localFile = "SecuritySettings.xml";
            _dbFileCache = "databaseSecuritySettingsCache.xml";
            _sharedFileCache = "sharedFileSecuritySettingsCache.xml";
        }
        #endregion

        #region Public Method(s)

        /// <summary>
        /// Writes to the store named in the document, then the matching local copies: the shared
        /// file plus its cache, or the database plus its cache. Every method refreshes
        /// SecuritySettings.xml so a local copy remains if the database or share is lost. An
        /// unrecognized method writes nothing.
        /// </summary>
        public void Save(SecurityXmlDoc document)
        {
            string xml = document.Serialize(true);

            switch (document.SecurityStorage.Method)
            {
                case SecurityStorageElement.MethodOption.File:
                    {
                        // Creates the shared file's folder if missing; errors from this or from
                        // WriteSharedFile propagate to the caller.
                        Directory.CreateDirectory(Path.GetDirectoryName(document.SecurityStorage.FileName));
                        WriteSharedFile(xml, document.SecurityStorage.FileName);
                        // Keep a cached copy of the shared file
                        WriteLocalFile(xml, _sharedFileCache);
                        // Write a local copy just to make sure we can still log in if we loose the DB or network share
                        WriteLocalFile(xml, _localFile);
                        // Make sure the database serves up the redirect
                        this.WriteRedirectStubToDatabase(document.Security.SecurityEnabled);
                    }
                    break;
                case SecurityStorageElement.MethodOption.Database:
                    {
                        WriteLocalFile(xml, _dbFileCache);
                        WriteLocalFile(xml, _localFile);
                        SystemDatabase.SaveSecurityXml(xml);
                    }
                    break;
                case SecurityStorageElement.MethodOption.Local:
                    {
                        WriteLocalFile(xml, _localFile);
                        // Local storage also writes the redirect stub so a database reader is sent
                        // to the local file.
                        this.WriteRedirectStubToDatabase(document.Security.SecurityEnabled);
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// A usable database document whose AlwaysDeferToLocalSecurity is false is returned at
        /// once; otherwise the local SecuritySettings.xml decides. Without a local file, the
        /// database document or deny-all is returned. Local or Unspecified return the local
        /// document, and Database returns the database document when one was found. Any other
        /// method loads the shared file the local document names.
        /// </summary>
        public SecurityXmlDoc GetSecurityXmlDocument()
        {
            SecurityXmlDoc securityDoc;
            // Cleared when neither the database nor its cache yields a document, which later makes
            // the Database and file fallbacks return the local document instead of deny-all.
            bool hasDatabaseWhereToLook = SystemDatabase.Configured;

            if (hasDatabaseWhereToLook)
            {
                string securityXml = SystemDatabase.GetSecurityXml();
                SecurityXmlDoc dbSecurityDoc = LoadXML(securityXml);
                if (dbSecurityDoc != null)
                {
                    WriteLocalFile(securityXml, _dbFileCache);
                }
                else
                {
                    // The database content did not load, so its last cached copy is used. If that
                    // copy's ErrorHandling is Deny, deny-all is returned at once.
                    string dbCache = LoadLocalSecurityXmlFile(_dbFileCache);
                    if (dbCache == null)
                    {
                        hasDatabaseWhereToLook = false;
                        securityDoc = this.DenyAll();
                    }
                    else
                    {
                        SecurityXmlDoc cacheSecurityDoc = new SecurityXmlDoc();
                        cacheSecurityDoc.Load(dbCache);
                        if (cacheSecurityDoc.SecurityStorage.ErrorHandling == SecurityStorageElement.CacheOption.Deny)
                        {
                            return this.DenyAll();
                        }

                        securityXml = dbCache;
                        dbSecurityDoc = cacheSecurityDoc;
                    }
                }

                if (dbSecurityDoc != null)
                {
                    if (dbSecurityDoc.Security.AlwaysDeferToLocalSecurity == false)
                    {
                        return dbSecurityDoc;
                    }
                    securityDoc = dbSecurityDoc;
                }
                else
                {
                    securityDoc = this.DenyAll();
                }
            }
            else
            {
                securityDoc = this.DenyAll();
            }

            string localSecurityXml = this.LoadLocalSecurityXmlFile(_localFile);

            SecurityXmlDoc failoverSecurityDoc = this.LoadXML(localSecurityXml);
            if (failoverSecurityDoc == null)
            {
                return securityDoc;
            }

            // Encryption keys come from the local document only when the chosen document has none
            // of its own.
            this.CopyEncryptionKeys(failoverSecurityDoc, securityDoc);

            switch (failoverSecurityDoc.SecurityStorage.Method)
            {
                case SecurityStorageElement.MethodOption
                    .Unspecified:
                    return failoverSecurityDoc;

                case SecurityStorageElement.MethodOption.Local:
                    return failoverSecurityDoc;

                case SecurityStorageElement.MethodOption.Database:
                    // Use the database document when a database was found
                    return hasDatabaseWhereToLook ? securityDoc : failoverSecurityDoc;

                default:
                    // With any other setting it means that file-storage method is applied, which should be next in line
                    string fileContent = this.LoadSharedSecurityXml(failoverSecurityDoc.SecurityStorage.FileName);
                    SecurityXmlDoc fileSecurityDoc = this.LoadXML(fileContent);

                    if (fileSecurityDoc != null)
                    {
                        this.WriteLocalFile(fileContent, _sharedFileCache);
                        this.CopyEncryptionKeys(failoverSecurityDoc, fileSecurityDoc);
                        return fileSecurityDoc;
                    }
                    else
                    {
                        // Failed to load from file

                        fileContent = this.LoadLocalSecurityXmlFile(_sharedFileCache);
                        fileSecurityDoc = this.LoadXML(fileContent);
                        if (fileSecurityDoc == null)
                        {
                            // We failed to load the filestore, so try the last successful database security content, or the failover document based on whether database has been found
                            return hasDatabaseWhereToLook ? securityDoc : failoverSecurityDoc;
                        }
                        else
                        {
                            // We got a file store from cache, so use it instead of the content that failed to load above
                            this.CopyEncryptionKeys(failoverSecurityDoc, fileSecurityDoc);
                            // A cached shared file is used only when its own ErrorHandling is not
                            // Deny; otherwise deny-all is returned.
                            return this.DenyOrUseCacheBasedOnErrorHandling(fileSecurityDoc);
                        }
                    }
            }
        }

        /// <summary>
        /// Writes an empty local settings file under the mutex if none exists. It then returns an
        /// enabled watcher that raises events only on last-write changes to that file. The caller
        /// owns and disposes the watcher.
        /// </summary>
        public FileSystemWatcher GetLocalFileUpdateWatcher()
        {
            string localFile = _localFolder + _localFile;
            using (new AutoMutex(_xmlFile_mutex))
            {
                if (!System.IO.File.Exists(localFile))
                {
                    // no file, so write an empty one
                    WriteLocalFile(string.Empty, localFile);
                }
            }

            FileSystemWatcher watcher = new FileSystemWatcher(Path.GetDirectoryName(localFile), Path.GetFileName(localFile))
            {
                NotifyFilter = NotifyFilters.LastWrite,
                EnableRaisingEvents = true,
            };
            return watcher;
        }

        public bool IsLocalSecurityFile(string file)
        {
            return Seagull.Framework.Utility.StringUtility.EqualInvariantCultureIgnoreCase(file, _localFolder + _localFile);
        }
        #endregion

        #region Private Method(s)

        /// <summary>
        /// Stores a minimal document in the database whose storage method is Local, pointing
        /// readers at each machine's local file. Enabled comes from bool.ToString, so it reads
        /// "True" or "False". Nothing is written when no database is configured.
        /// </summary>
        private void WriteRedirectStubToDatabase(bool securityEnabled)
        {
            if (SystemDatabase.Configured)
            {
                var str = @"<?xml version='1.0' encoding='utf-8'?><Security Enabled='";
                var str2 = @"' Version='10.1'><SecurityStorage Method='Local' ErrorHandling='Cache'/><SecurityOptions AllowLoginOverride='False'/></Security>";
                str += securityEnabled.ToString();
                str = str + str2;
                str.Replace("'", "\"");
                WriteLocalFile(str, _dbFileCache);
                SystemDatabase.SaveSecurityXml(str);
            }
        }

        /// <summary>
        /// Leaves a target that already has keys untouched; otherwise the target takes both the key
        /// list and the EncryptWhenSaving flag from the source.
        /// </summary>
        private void CopyEncryptionKeys(SecurityXmlDoc from, SecurityXmlDoc to)
        {
            if (to.EncryptionKeys.Count > 0)
            {
                return;
            }
            to.EncryptWhenSaving = from.EncryptWhenSaving;
            to.EncryptionKeys = from.EncryptionKeys;
        }

        /// <summary>
        /// file is a name inside the local folder. The read happens under the mutex and yields null
        /// for a missing, empty or unreadable file.
        /// </summary>
        private string LoadLocalSecurityXmlFile(string file)
        {
            string content;
            using (new AutoMutex(_xmlFile_mutex))
            {
                content = this.LoadSharedSecurityXml(_localFolder + file);
            }
            return content;
        }

        /// <summary>
        /// Runs work inline unless CLRImpersonate reports that a second impersonation would fail.
        /// In that case the caller blocks on the task until it finishes.
        /// </summary>
        private TResult SafeExecuteImpersonated<TResult>(Func<TResult> work)
        {
            if (CLRImpersonate.WillFailToDoubleImpersonate())
            {
                // Impersonating again on this thread would fail, so run the work on another thread without the external impersonation
                var task = Task.Factory.StartNew(() => { CLRImpersonate.ForceDiscardExternalImpersonation(); return work(); });
                try
                {
                    return task.Result;
                }
                catch (AggregateException ae)
                {
                    // Rethrows the first underlying exception so callers see the work's own error
                    // rather than an AggregateException.
                    throw ae.Flatten().InnerException;
                }
                finally
                {
                    task.Dispose();
                }
            }
            else
            {
                return work();
            }
        }

        private string LoadSharedSecurityXml(string file)
        {
            try
            {
                string xml = System.IO.File.ReadAllText(file, Encoding.UTF8);

                // An empty file counts as missing, so callers fall back exactly as when the read
                // throws.
                return xml.Length == 0 ? null : xml;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a document with one Everyone entry (S-1-1-0), named by translating that SID on
        /// this machine. With defaultAllow, each application gets its default allow mask and the
        /// admin console an explicit allow. Without it, every application denies all 32 bits. The
        /// indexer lookups work because the parameterless UserRightElement constructor adds an
        /// entry for every application key.
        /// </summary>
        private SecurityXmlDoc CreateSecurityXml(bool defaultAllow = true)
        {
            SecurityXmlDoc doc = new SecurityXmlDoc();

            UserRightElement right = new UserRightElement();
            right.SID = "S-1-1-0"; // Everyone
            right.Name = new SecurityIdentifier(right.SID).Translate(typeof(NTAccount)).Value;

            if (defaultAllow)
            {
                foreach (SecurityApplication application in SecurityManager.ApplicationNames.Keys)
                {
                    right.Application[application].Allow = SecurityManager.PermissionInfo.GetDefaultApplicationPermissions(application);
                }
            }
            else
            {
                foreach (SecurityApplication application in SecurityManager.ApplicationNames.Keys)
                {
                    right.Application[application].Deny = 0xFFFFFFFF;
                }
            }

            // Allow admin console access
            if (defaultAllow)
            {
                right.Application[SecurityApplication.AdminConsole].Allow = 31u;
            }

            doc.UserRights.Add(right.Name, right);

            doc.Security.SecurityEnabled = true;

            return doc;
        }

        private SecurityXmlDoc DenyAll()
        {
            return this.CreateSecurityXml(false);
        }

        private SecurityXmlDoc DenyOrUseCacheBasedOnErrorHandling(SecurityXmlDoc cache)
        {
            if (cache.SecurityStorage.ErrorHandling == SecurityStorageElement.CacheOption.Deny)
            {
                return this.DenyAll();
            }
            else
            {
                return cache;
            }
        }

        /// <summary>
        /// Returns null for null input, for a document Load rejects, or when Load throws, so
        /// callers need only one null check.
        /// </summary>
        private SecurityXmlDoc LoadXML(string xml)
        {
            try
            {
                SecurityXmlDoc securityDoc = new SecurityXmlDoc();
                if (xml != null && securityDoc.Load(xml))
                {
                    return securityDoc;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Tries SystemDatabase.SaveSecurityXml first. The mutex-guarded, impersonated direct write
        /// into the local folder runs only when that call throws.
        /// </summary>
        private void WriteLocalFile(string xml, string fileName)
        {
            try
            {
                if (SystemDatabase.SaveSecurityXml(xml, fileName))
                {
                    return;
                }
            }
            catch
            {
                // We couldn't save stuff the normal way, probably a security error, so fall back to helper class
                using (new AutoMutex(_xmlFile_mutex))
                    this.SafeExecuteImpersonated<int>(() =>
                    {
                        using (new ImpersonateBTSecurityUser())
                            System.IO.File.WriteAllText(Path.Combine(_localFolder, fileName), xml, Encoding.UTF8);

                        return 0;
                    });
            }
        }

        /// <summary>
        /// Writes to the full path given, under the mutex but without impersonation; failures
        /// propagate to Save.
        /// </summary>
        private void WriteSharedFile(string xml, string fileName)
        {
            using (new AutoMutex(_xmlFile_mutex))
                System.IO.File.WriteAllText(fileName, xml, Encoding.UTF8);
        }

        #endregion
    }
}
