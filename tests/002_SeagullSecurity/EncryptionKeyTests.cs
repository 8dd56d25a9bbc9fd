/*
 * Writes security settings with encryption keys through SecurityManager and checks how the keys,
 * the active key and the encrypt-on-save flag are handed back. Dispose writes back the local file
 * text saved at construction, or an empty file if there was none.
 */
using System;
using System.IO;
using System.Threading;
using Seagull.Security;
using Xunit;

namespace Seagull.Tests.Security
{
    /// <summary>
    /// Shares a collection with SettingsDocumentTests so xUnit does not run them in parallel; both
    /// rewrite the same local settings file.
    /// </summary>
    [Collection("SecuritySettings")]
    public class EncryptionKeyTests : IDisposable
    {
        private static readonly string LocalFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Seagull Security", "SecuritySettings.xml");
        private readonly string _saved = File.Exists(LocalFile) ? File.ReadAllText(LocalFile) : string.Empty;

        public void Dispose()
        {
            File.WriteAllText(LocalFile, _saved);
        }

        private static void Write(SecurityXmlDoc doc, string marker)
        {
            doc.SecurityStorage.Method = SecurityStorageElement.MethodOption.Local;
            // A fresh Guid per write lets the loop below tell the new document from the previous
            // one.
            doc.SecurityStorage.FileName = marker;   // tells this version from the one before
            SecurityManager.WriteUpdatedSecurityXmlDocument(doc);
            // The manager picks up the write later, so this polls for up to 100 × 100 ms = 10 s
            // until the marker shows.
            for (int i = 0; i < 100 && SecurityManager.GetSecurityXmlDocument().SecurityStorage.FileName != marker; i++)
                Thread.Sleep(100);
        }

        [Fact]
        public void FormatKeys_ComeFromTheSettings()
        {
            SecurityXmlDoc doc = new SecurityXmlDoc();
            doc.Security.SecurityEnabled = true;
            doc.EncryptWhenSaving = true;
            // The unparsable date comes back as DateTime.MinValue and "AQID" decodes to bytes 1,
            // 2, 3, as asserted below.
            doc.EncryptionKeys.Add(new EncryptionKeyElement { EncryptionKeyName = "Old", CreationDate = "not a date", KeyData = "AQID", Method = "AES" });
            doc.EncryptionKeys.Add(new EncryptionKeyElement { EncryptionKeyName = "Current", CreationDate = "2024-05-01", IsActiveKey = true,
                KeyData = Convert.ToBase64String(new byte[] { 9, 8, 7, 6 }), Method = "AES" });
            Write(doc, Guid.NewGuid().ToString());

            // The entry flagged IsActiveKey is the one returned, not merely the last or first.
            EncryptionKey active = SecurityManager.Instance.GetActiveFormatEncryptionKey();
            Assert.Equal("Current", active.EncryptionKeyName);
            Assert.Equal(new DateTime(2024, 5, 1), active.CreationDate);
            Assert.Equal(new byte[] { 9, 8, 7, 6 }, active.Key);
            Assert.Equal(EncryptionAlgorithm.AES, active.Algorithm);
            var keys = SecurityManager.Instance.GetFormatEncryptionKeys();
            Assert.Equal(2, keys.Count);
            Assert.Equal(DateTime.MinValue, keys[0].CreationDate);
            Assert.Equal(new byte[] { 1, 2, 3 }, keys[0].Key);
            // True here because both SecurityEnabled and EncryptWhenSaving are set.
            Assert.True(SecurityManager.Instance.GetEncryptLabelFormats());

            // encryption needs security enabled; without keys there is nothing to hand out
            doc.Security.SecurityEnabled = false;
            Write(doc, Guid.NewGuid().ToString());
            Assert.False(SecurityManager.Instance.GetEncryptLabelFormats());
            doc.EncryptionKeys.Clear();
            Write(doc, Guid.NewGuid().ToString());
            // With no keys both calls give null rather than an empty key or list.
            Assert.Null(SecurityManager.Instance.GetActiveFormatEncryptionKey());
            Assert.Null(SecurityManager.Instance.GetFormatEncryptionKeys());
        }
    }
}
