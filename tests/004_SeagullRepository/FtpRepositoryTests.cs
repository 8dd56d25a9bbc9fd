using System;
using System.IO;
using System.Linq;
using System.Text;
using Seagull.Repository;
using Seagull.Repository.Exceptions;
using Xunit;

namespace Seagull.Tests.Repository
{
    /// <summary>The FTP repository against vsftpd (.ci/services/vsftpd.sh).</summary>
    public class FtpRepositoryTests
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        /// <summary>ftp://user:password@host:port of the test server.</summary>
        internal static readonly string Server = string.Format("ftp://{0}:{1}@{2}:{3}",
            Settings.Get("SEAGULL_FTP_USER", "seagullftp"), Settings.Get("SEAGULL_FTP_PASSWORD", "seagullftp"),
            Settings.Get("SEAGULL_FTP_HOST", "127.0.0.1"), Settings.Get("SEAGULL_FTP_PORT", "2121"));

        /// <summary>A new, created folder on the server.</summary>
        internal static string NewFolder(string server = null)
        {
            string folder = (server ?? Server) + "/t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            RepositoryFolder.FromPath(folder, null).Create();
            return folder;
        }

        [Fact]
        public void Ftp_WriteAppendReadListCopyRenameMoveDelete()
        {
            WriteAppendReadListCopyRenameMoveDelete(Server, root => "c.txt");
        }

        /// <summary>The round trip of a remote server's files and folders; the rename target is made from the folder.</summary>
        internal static void WriteAppendReadListCopyRenameMoveDelete(string server, Func<string, string> renameTarget)
        {
            string root = NewFolder(server);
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
            copy.Rename(renameTarget(root));
            copy.MoveTo(root + "/d.txt", false);
            file.Delete();
            RepositoryFolder.FromPath(root + "/sub", null).Delete(true);
            Assert.Equal(new[] { "d.txt" }, folder.GetFiles().Select(f => f.Name));
            Assert.Equal(11, folder.GetFiles()[0].FileInfo.Length);
            folder.Delete(true);
            Assert.False(folder.Exists());
        }

        [Fact]
        public void Ftp_MoveChecksTheUserAndMissingItemsThrow()
        {
            string root = NewFolder();
            RepositoryFile file = RepositoryFile.FromPath(root + "/a.txt", null);
            file.WriteAllText("a", Utf8);
            file.MoveTo(root + "/b.txt", false);   // the same user:password in the destination
            Assert.True(RepositoryFile.FromPath(root + "/b.txt", null).Exists());
            string otherUser = root.Replace(Settings.Get("SEAGULL_FTP_USER", "seagullftp") + ":", "someoneelse:");
            Assert.Throws<RepositoryException>(() => RepositoryFile.FromPath(root + "/b.txt", null).MoveTo(otherUser + "/c.txt", false));

            Assert.Throws<FileNotFoundException>(() => RepositoryFile.FromPath(root + "/missing.txt", null).ReadAllText(Utf8));
            Assert.Throws<RepositoryFileNotFoundException>(() => RepositoryFolder.FromPath(root + "/missing", null).GetFiles());
            RepositoryFolder folder = RepositoryFolder.FromPath(root, null);
            folder.Refresh();
            Assert.True(folder.DirectoryInfo.LastWriteTime > DateTime.Now.AddDays(-2));
        }
    }
}
