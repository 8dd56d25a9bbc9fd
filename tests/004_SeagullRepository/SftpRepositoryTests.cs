using System;
using System.Linq;
using System.Text;
using Seagull.Repository;
using Seagull.Repository.Exceptions;
using Xunit;

namespace Seagull.Tests.Repository
{
    /// <summary>The SFTP repository (SecureBlackbox stand-in over SSH.NET) against sshd (.ci/services/sshd.sh).</summary>
    public class SftpRepositoryTests
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);
        internal static readonly string User = Settings.Get("SEAGULL_SFTP_USER", "seagullsftp");
        internal static readonly string KeyFile = Settings.Get("SEAGULL_SFTP_KEY", "/tmp/seagull-sshd/client_key");
        private static readonly string HostAndHome = string.Format("{0}:{1}{2}", Settings.Get("SEAGULL_SFTP_HOST", "127.0.0.1"),
            Settings.Get("SEAGULL_SFTP_PORT", "2222"), Settings.Get("SEAGULL_SFTP_ROOT", "/tmp/seagull-sftp/home"));

        /// <summary>sftp://user:password@host:port/home of the test server.</summary>
        internal static readonly string Server = string.Format("sftp://{0}:{1}@{2}", User, Settings.Get("SEAGULL_SFTP_PASSWORD", "seagullsftp"), HostAndHome);

        /// <summary>A new, created folder in the user's home.</summary>
        internal static string NewFolder()
        {
            return FtpRepositoryTests.NewFolder(Server);
        }

        [Fact]
        public void Sftp_WriteAppendReadListCopyRenameMoveDelete()
        {
            FtpRepositoryTests.WriteAppendReadListCopyRenameMoveDelete(Server, root => root + "/sub/c.txt");
        }

        [Fact]
        public void Sftp_KeyAuthentication()
        {
            string root = NewFolder();
            var settings = new RepositorySettings();
            settings.Authorization.PublicKeyFile = KeyFile;
            string keyPath = root.Replace(Server, "sftp://" + User + "@" + HostAndHome) + "/key.txt";
            RepositoryFile.FromPath(keyPath, settings).WriteAllText("by key", Utf8);
            Assert.Equal("by key", RepositoryFile.FromPath(root + "/key.txt", null).ReadAllText(Utf8));

            settings.Authorization.PublicKeyFile = "/nonexistent/key";
            Assert.Throws<RepositoryException>(() => RepositoryFile.FromPath(keyPath, settings));
        }

        [Fact]
        public void Sftp_CopyOverALongerFileAndMissingFiles()
        {
            string root = NewFolder();
            RepositoryFile.FromPath(root + "/long.txt", null).WriteAllText("a much longer text", Utf8);
            RepositoryFile shortFile = RepositoryFile.FromPath(root + "/short.txt", null);
            shortFile.WriteAllText("short", Utf8);
            shortFile.CopyTo(root + "/long.txt", true);
            Assert.Equal("short", RepositoryFile.FromPath(root + "/long.txt", null).ReadAllText(Utf8));
            RepositoryFile other = RepositoryFile.FromPath(root + "/other.txt", null);
            other.WriteAllText("other", Utf8);
            Assert.Throws<RepositoryFileAlreadyExistsException>(() => other.CopyTo(root + "/long.txt", false));
            Assert.Throws<RepositoryFileAlreadyExistsException>(() => other.MoveTo(root + "/long.txt", false));
            Assert.Equal("short", RepositoryFile.FromPath(root + "/long.txt", null).ReadAllText(Utf8));
            other.MoveTo(root + "/my file.txt", false);
            Assert.Contains("my file.txt", RepositoryFolder.FromPath(root, null).GetFiles().Cast<RepositoryFile>().Select(f => f.Name));

            RepositoryFile missing = RepositoryFile.FromPath(root + "/missing.txt", null);
            Assert.False(missing.Exists());
            Assert.Throws<RepositoryFileNotFoundException>(() => missing.ReadAllText(Utf8));
            Assert.Throws<RepositoryFolderNotFoundException>(() => RepositoryFolder.FromPath(root + "/missing", null).GetFolders());
        }
    }
}
