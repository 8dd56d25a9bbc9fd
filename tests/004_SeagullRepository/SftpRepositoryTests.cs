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
            string folder = Server + "/t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            RepositoryFolder.FromPath(folder, null).Create();
            return folder;
        }

        [Fact]
        public void Sftp_WriteAppendReadListCopyRenameMoveDelete()
        {
            string root = NewFolder();
            RepositoryFile file = RepositoryFile.FromPath(root + "/a.txt", null);
            file.WriteAllText("hello", Utf8);
            file.AppendText(" world", Utf8);
            Assert.Equal("hello world", RepositoryFile.FromPath(root + "/a.txt", null).ReadAllText(Utf8));

            RepositoryFolder.FromPath(root + "/sub", null).Create();
            file.CopyTo(root + "/sub/b.txt", false);
            RepositoryFolder folder = RepositoryFolder.FromPath(root, null);
            Assert.Equal(new[] { "sub" }, folder.GetFolders().Select(f => f.Name));
            Assert.Equal(new[] { "a.txt" }, folder.GetFiles("*.txt").Select(f => f.Name));

            RepositoryFile copy = RepositoryFile.FromPath(root + "/sub/b.txt", null);
            copy.Rename(root + "/sub/c.txt");
            copy.MoveTo(root + "/d.txt", false);
            file.Delete();
            RepositoryFolder.FromPath(root + "/sub", null).Delete(true);
            Assert.Equal(new[] { "d.txt" }, folder.GetFiles().Select(f => f.Name));
            Assert.Equal(11, folder.GetFiles()[0].FileInfo.Length);
            folder.Delete(true);
            Assert.False(folder.Exists());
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

            RepositoryFile missing = RepositoryFile.FromPath(root + "/missing.txt", null);
            Assert.False(missing.Exists());
            Assert.Throws<RepositoryFileNotFoundException>(() => missing.ReadAllText(Utf8));
            Assert.Throws<RepositoryFolderNotFoundException>(() => RepositoryFolder.FromPath(root + "/missing", null).GetFolders());
        }
    }
}
