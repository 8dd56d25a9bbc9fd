/*
 * Writes security settings through SecurityManager and waits for it to read the local file again.
 * It also checks the default of denying everything, and shared-file storage read on Poll,
 * including the cached or denying fallback when the file is gone. Each instance saves the local
 * file's text and restores it on Dispose. It also deletes its own temporary folder for the shared
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Seagull.Security;
using Xunit;

namespace Seagull.Tests.Security
{
    /// <summary>The security settings in the local folder (CommonApplicationData, /usr/share under Mono) and a shared file.</summary>
    [Collection("SecuritySettings")]
    public class SettingsDocumentTests : IDisposable
    {
        private static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Seagull Security");
        private static readonly string LocalFile = Path.Combine(Folder, "SecuritySettings.xml");
        private readonly string _saved;
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so each instance gets a separate
        /// folder that Dispose deletes.
        /// </summary>
        private readonly string _shared = Path.Combine(Path.GetTempPath(), "seagull-security-" + Guid.NewGuid().ToString("N"), "Shared.xml");

        public SettingsDocumentTests()
        {
            _saved = File.Exists(LocalFile) ? File.ReadAllText(LocalFile) : string.Empty;
        }

        public void Dispose()
        {
            File.WriteAllText(LocalFile, _saved);
            if (Directory.Exists(Path.GetDirectoryName(_shared)))
                Directory.Delete(Path.GetDirectoryName(_shared), true);
        }

        // the manager reads the settings again once it sees the local file change
        private static SecurityXmlDoc WaitFor(Func<SecurityXmlDoc, bool> condition)
        {
            // Up to 100 tries at 100 ms, about 10 s. Timing out throws rather than handing back a
            // stale document.
            for (int i = 0; i < 100; i++) {
                SecurityXmlDoc doc = SecurityManager.GetSecurityXmlDocument();
                if (condition(doc))
                    return doc;
                Thread.Sleep(100);
            }
            throw new TimeoutException("the security settings were not read again");
        }

        /// <summary>
        /// Starts with security enabled so each test's document turns enforcement on.
        /// </summary>
        private static SecurityXmlDoc NewDocument(SecurityStorageElement.MethodOption method)
        {
            SecurityXmlDoc doc = new SecurityXmlDoc();
            doc.SecurityStorage.Method = method;
            doc.Security.SecurityEnabled = true;
            return doc;
        }

        [Fact]
        public void LocalSettings_AreWrittenAndReadBack()
        {
            SecurityXmlDoc doc = NewDocument(SecurityStorageElement.MethodOption.Local);
            doc.SecurityOptions.AllowLoginOverride = true;
            doc.UserRights.Add("Users", new UserRightElement("Users", "BUILTIN", @"BUILTIN\Users", "S-1-5-32-545", AccountType.Group));
            // 0x10 is denied for Librarian and read back unchanged below.
            doc.UserRights["Users"].Application[SecurityApplication.Librarian].Deny = 0x10;
            // Logging for BarTender records only the save-format bit, which reads back as 4.
            doc.Logging[SecurityApplication.BarTender].Actions = SecurityManager.GetPermissionBit(SecurityPermission.BarTender_SaveFormat);
            SecurityManager.WriteUpdatedSecurityXmlDocument(doc);

            // Waits on AllowLoginOverride because the document read before this write had it
            // false.
            SecurityXmlDoc read = WaitFor(d => d.SecurityOptions.AllowLoginOverride);
            Assert.True(SecurityManager.IsLocalSecurityFile(LocalFile));
            // The written file holds Allow attributes, including those the test did not set.
            Assert.Contains("Allow=\"", File.ReadAllText(LocalFile));
            Assert.True(read.Security.SecurityEnabled);
            Assert.True(SecurityManager.Instance.AllowLoginOverride);
            UserRightElement users = read.UserRights.Values.Single(right => right.SID == "S-1-5-32-545");
            Assert.Equal(AccountType.Group, users.AccountType);
            // BarTender was never given rights for Users, yet it reads back with the default
            // BarTender permissions.
            Assert.Equal(SecurityManager.GetDefaultApplicationPermissions(SecurityApplication.BarTender), users.Application[SecurityApplication.BarTender].Allow);
            Assert.Equal(0x10u, users.Application[SecurityApplication.Librarian].Deny);
            Assert.Equal(4u, read.Logging[SecurityApplication.BarTender].Actions);
            Assert.Equal(0u, read.DigitalSignatures[SecurityApplication.BarTender].Actions);

            // the document handed out is a copy
            read.SecurityOptions.AllowLoginOverride = false;
            // Changing the returned document does not reach the manager's own copy.
            Assert.True(SecurityManager.GetSecurityXmlDocument().SecurityOptions.AllowLoginOverride);
        }

        [Fact]
        public void NoSettings_DenyEveryoneEverything()
        {
            // An empty local file reads as enabled security with one right, for the well-known
            // Everyone SID S-1-1-0, denying all 32 bits in every named application.
            File.WriteAllText(LocalFile, string.Empty);
            SecurityXmlDoc read = WaitFor(d => d.UserRights.Count == 1 && d.UserRights.Values.First().SID == "S-1-1-0");
            Assert.True(read.Security.SecurityEnabled);
            Assert.All(SecurityManager.ApplicationNames.Keys, application =>
                Assert.Equal(0xFFFFFFFFu, read.UserRights.Values.First().Application[application].Deny));
        }

        [Fact]
        public void SharedFile_IsFollowed_AndItsCacheUsedOrDeniedWhenItIsGone()
        {
            SecurityXmlDoc doc = NewDocument(SecurityStorageElement.MethodOption.File);
            doc.SecurityStorage.FileName = _shared;
            doc.SecurityStorage.ErrorHandling = SecurityStorageElement.CacheOption.Cache;
            SecurityManager.WriteUpdatedSecurityXmlDocument(doc);
            // Writing a File-method document through the manager also creates the shared file at
            // FileName.
            WaitFor(d => d.SecurityStorage.Method == SecurityStorageElement.MethodOption.File);
            Assert.True(File.Exists(_shared));

            // another machine changes the shared file: a poll reads it
            doc.SecurityOptions.AllowLoginOverride = true;
            // Writing the shared file directly bypasses the manager. Poll then reads it at once,
            // so no WaitFor is needed.
            File.WriteAllText(_shared, doc.Serialize(true));
            SecurityManager.Poll();
            Assert.True(SecurityManager.GetSecurityXmlDocument().SecurityOptions.AllowLoginOverride);

            // the shared file is gone: its cached copy stands in
            File.Delete(_shared);
            // With CacheOption.Cache, the last copy read stands in when the shared file is
            // missing.
            SecurityManager.Poll();
            Assert.True(SecurityManager.GetSecurityXmlDocument().SecurityOptions.AllowLoginOverride);

            // ... unless the settings say to deny on an error
            doc.SecurityStorage.ErrorHandling = SecurityStorageElement.CacheOption.Deny;
            // The manager writes the shared file again here, which is why it is deleted a second
            // time below.
            SecurityManager.WriteUpdatedSecurityXmlDocument(doc);
            WaitFor(d => d.SecurityStorage.ErrorHandling == SecurityStorageElement.CacheOption.Deny);
            File.Delete(_shared);
            SecurityManager.Poll();
            SecurityXmlDoc denied = SecurityManager.GetSecurityXmlDocument();
            // With CacheOption.Deny a missing file leaves a single Everyone right that denies
            // every bit.
            Assert.Equal("S-1-1-0", denied.UserRights.Values.Single().SID);
            Assert.Equal(0xFFFFFFFFu, denied.UserRights.Values.Single().Application[SecurityApplication.BarTender].Deny);
        }
    }
}
