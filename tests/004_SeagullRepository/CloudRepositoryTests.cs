/*
 * Exercises the repository backends chosen by URI scheme — webdav, amazon, dropbox, onedrive,
 * cloud and lib — against one shared throw-away setup. The static constructor writes an account
 * file in a new temporary folder and points three environment variables at it and at cloud and
 * vault folders beside it. Each test builds its paths with Unique to keep cases apart, then
 * writes, reads, copies, renames, moves, lists and deletes through RepositoryFile and
 * RepositoryFolder. Separate tests cover WebDAV locks, S3 copy limits and conflicting moves, and
 * Librarian revisions and undelete.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Seagull.Repository;
using Xunit;

namespace Seagull.Tests.Repository
{
    /// <summary>
    /// The cloud backends through their stand-ins: WebDAV (Apache mod_dav), Amazon S3 (moto_server), Dropbox and
    /// OneDrive (local folders), cloud:// (by the account's type) and the Librarian vault (a local folder).
    /// </summary>
    public class CloudRepositoryTests
    {
        /// <summary>A throw-away account store, cloud folders and vault; the WebDAV account is the server's host:port.</summary>
        internal static readonly string WebDavHost = new Uri(Settings.Get("SEAGULL_WEBDAV_URL", "http://127.0.0.1:58090/dav/")).Authority;
        /// <summary>
        /// Only the path part of the WebDAV URL; Unique joins it to the host with its trailing
        /// slash removed.
        /// </summary>
        internal static readonly string WebDavPath = new Uri(Settings.Get("SEAGULL_WEBDAV_URL", "http://127.0.0.1:58090/dav/")).AbsolutePath;

        static CloudRepositoryTests()
        {
            // A new GUID gives each process its own root folder.
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "seagull-cloud-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            // One account per line: the name used as the URI host, the backend type, then
            // key=value settings. The WebDAV account is named by the server's host:port, while dbx
            // and od carry no settings.
            File.WriteAllLines(System.IO.Path.Combine(root, "accounts.txt"), new[]
            {
                WebDavHost + " WebDav user=" + Settings.Get("SEAGULL_WEBDAV_USER", "seagull") + " password=" + Settings.Get("SEAGULL_WEBDAV_PASSWORD", "seagull"),
                "s3 AmazonS3 endpoint=" + Settings.Get("SEAGULL_S3_URL", "http://127.0.0.1:55500") + " accessKey=" + Settings.Get("SEAGULL_S3_ACCESS_KEY", "seagull")
                    + " secretKey=" + Settings.Get("SEAGULL_S3_SECRET_KEY", "seagullsecret"),
                "dbx Dropbox",
                "od OneDrive",
            });
            // These variables are process-wide, so any code reading them after this point sees
            // this setup.
            Environment.SetEnvironmentVariable("SEAGULL_CLOUD_ACCOUNTS", System.IO.Path.Combine(root, "accounts.txt"));
            Environment.SetEnvironmentVariable("SEAGULL_CLOUD_ROOT", System.IO.Path.Combine(root, "cloud"));
            Environment.SetEnvironmentVariable("SEAGULL_LIBRARIAN_VAULT", System.IO.Path.Combine(root, "vault"));
        }

        /// <summary>
        /// Calling this empty method from another class forces the static constructor above to run
        /// first.
        /// </summary>
        internal static void Init()
        {
        }

        internal static string Unique(string root)
        {
            return root.Replace("{webdav}", WebDavHost + WebDavPath.TrimEnd('/')).Replace("{id}", Guid.NewGuid().ToString("N").Substring(0, 8));
        }

        /// <summary>
        /// UTF-8 without a byte-order mark, so the stored bytes are exactly the text; the 11-byte
        /// length check below depends on it.
        /// </summary>
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        private static string[] Names(RepositoryFolder folder)
        {
            // Sorting makes the result independent of each backend's listing order.
            return folder.GetFiles().Cast<RepositoryFile>().Select(f => f.Name).OrderBy(n => n).ToArray();
        }

        [Theory]
        [InlineData("webdav://{webdav}/t{id}")]
        [InlineData("cloud://{webdav}/t{id}")]
        [InlineData("amazon://s3/us-east-1/b{id}")]
        [InlineData("amazon://s3/us-east-1/b{id}/t{id}")]
        [InlineData("dropbox://dbx/t{id}")]
        [InlineData("cloud://dbx/t{id}")]
        [InlineData("onedrive://od/t{id}")]
        [InlineData("cloud://od/t{id}")]
        [InlineData("lib://t{id}")]
        public void FilesAndFoldersRoundTrip(string uri)
        {
            string root = Unique(uri);
            // RootFolder is the folder the URI itself names.
            RepositoryFolder folder = Seagull.Repository.Repository.CreateInstance(root, null).RootFolder;
            folder.Create();
            Assert.True(folder.Exists());

            RepositoryFile a = RepositoryFile.FromPath(root + "/a.txt", null);
            a.WriteAllText("hello world", Utf8);
            Assert.Equal("hello world", RepositoryFile.FromPath(root + "/a.txt", null).ReadAllText(Utf8));

            a.CopyTo(root + "/b.txt", false);
            // Copying onto an existing file without overwrite must throw.
            Assert.ThrowsAny<Exception>(() => a.CopyTo(root + "/b.txt", false));
            Assert.Equal(new[] { "a.txt", "b.txt" }, Names(folder));
            // The .bak file checks that "*.txt" matches only names ending in .txt, not every name
            // containing it.
            RepositoryFile.FromPath(root + "/b.txt.bak", null).WriteAllText("backup", Utf8);
            Assert.Equal(new[] { "a.txt", "b.txt" }, folder.GetFiles("*.txt").Cast<RepositoryFile>().Select(f => f.Name).OrderBy(n => n).ToArray());
            RepositoryFile.FromPath(root + "/b.txt.bak", null).Delete();

            // Rename takes only the new name, so the file stays in the same folder.
            a.Rename("c.txt");
            RepositoryFolder sub = Seagull.Repository.Repository.CreateInstance(root + "/sub", null).RootFolder;
            sub.Create();
            Assert.Equal("sub", sub.DirectoryInfo.Name);
            // After the move the root lists only c.txt, while sub holds b.txt with its original
            // text.
            RepositoryFile.FromPath(root + "/b.txt", null).MoveTo(root + "/sub/b.txt", false);
            Assert.Equal(new[] { "c.txt" }, Names(folder));
            RepositoryFile moved = RepositoryFile.FromPath(root + "/sub/b.txt", null);
            Assert.Equal("hello world", moved.ReadAllText(Utf8));
            Assert.Equal(11, moved.FileInfo.Length);
            // GetFolders lists the one subfolder by name.
            Assert.Equal(new[] { "sub" }, folder.GetFolders().Cast<RepositoryFolder>().Select(f => f.Name).ToArray());

            RepositoryFile.FromPath(root + "/c.txt", null).Delete();
            Assert.False(RepositoryFile.FromPath(root + "/c.txt", null).Exists());
            if (!uri.StartsWith("lib")) // the vault deletes a folder whole
            {
                // A non-recursive delete of a non-empty folder may throw or do nothing.
                // Record.Exception absorbs either, and only the outcome is checked.
                Record.Exception(() => folder.Delete(false));
                Assert.True(folder.Exists()); // a folder that holds items stays
            }
            // Recursive delete removes the subfolder and its file; a fresh instance then confirms
            // the root is gone.
            folder.Delete(true);
            Assert.False(Seagull.Repository.Repository.CreateInstance(root, null).RootFolder.Exists());
        }

        [Fact]
        public void WebDavLockKeepsOtherWritersOut()
        {
            string path = Unique("webdav://{webdav}/l{id}.txt");
            RepositoryFile file = RepositoryFile.FromPath(path, null);
            file.WriteAllText("1", Encoding.UTF8);
            // The first taker gets the lock and can still write.
            Assert.True(file.Lock());
            file.WriteAllText("2", Encoding.UTF8);
            RepositoryFile other = RepositoryFile.FromPath(path, null);
            // A second object for the same path cannot lock it, and its write throws while the
            // lock is held.
            Assert.False(other.Lock());
            Assert.ThrowsAny<Exception>(() => other.WriteAllText("3", Encoding.UTF8));
            file.Unlock();
            // After Unlock the other object's write succeeds, and the former holder reads that
            // value.
            other.WriteAllText("3", Encoding.UTF8);
            Assert.Equal("3", file.ReadAllText(Encoding.UTF8));
            other.Delete();
        }

        [Fact]
        public void AmazonS3CopyStaysInAccountAndRegionAndMoveKeepsConflicts()
        {
            // The bucket name carries the {id}, so each run works in a new bucket.
            string bucket = Unique("amazon://s3/us-east-1/b{id}");
            Seagull.Repository.Repository.CreateInstance(bucket + "/a", null).RootFolder.Create();
            Seagull.Repository.Repository.CreateInstance(bucket + "/b", null).RootFolder.Create();
            RepositoryFile file = RepositoryFile.FromPath(bucket + "/a/x.txt", null);
            file.WriteAllText("a", Encoding.UTF8);
            // Copy targets in another region or under another account are rejected with
            // RepositoryException.
            Assert.Throws<Seagull.Repository.Exceptions.RepositoryException>(() => file.CopyTo(bucket.Replace("us-east-1", "eu-west-1") + "/y.txt", false));
            Assert.Throws<Seagull.Repository.Exceptions.RepositoryException>(() => file.CopyTo(bucket.Replace("//s3/", "//other/") + "/y.txt", false));

            RepositoryFile.FromPath(bucket + "/b/x.txt", null).WriteAllText("b", Encoding.UTF8);
            // Moves folder a onto b, which already holds an x.txt, passing false as the second
            // argument.
            Seagull.Repository.Repository.CreateInstance(bucket + "/a", null).RootFolder.MoveTo(bucket + "/b", false, null);
            Assert.Equal("a", file.ReadAllText(Encoding.UTF8)); // not moved over b/x.txt, so a/ stays
            Assert.Equal("b", RepositoryFile.FromPath(bucket + "/b/x.txt", null).ReadAllText(Encoding.UTF8));

            Seagull.Repository.Repository.CreateInstance(bucket + "/c/sub", null).RootFolder.Create();
            Seagull.Repository.Repository.CreateInstance(bucket + "/d/sub", null).RootFolder.Create();
            RepositoryFile nested = RepositoryFile.FromPath(bucket + "/c/sub/y.txt", null);
            nested.WriteAllText("c", Encoding.UTF8);
            RepositoryFile.FromPath(bucket + "/d/sub/y.txt", null).WriteAllText("d", Encoding.UTF8);
            // The same conflict one level down, so the clash must be found inside nested folders.
            Seagull.Repository.Repository.CreateInstance(bucket + "/c", null).RootFolder.MoveTo(bucket + "/d", false, null);
            Assert.Equal("c", nested.ReadAllText(Encoding.UTF8)); // not moved over d/sub/y.txt, so c/ stays
            // Recursive delete of the whole bucket removes everything this test created.
            Seagull.Repository.Repository.CreateInstance(bucket, null).RootFolder.Delete(true);
        }

        [Fact]
        public void LibrarianKeepsRevisionsAndDeletedFiles()
        {
            var settings = new RepositorySettings();
            // With these settings each write raises the revision and a delete stays recoverable,
            // as the asserts below check.
            settings.Librarian.AllowRevisionNumberIncrement = true;
            settings.Librarian.AutoPurgeAfterDelete = false;
            RepositoryFile file = RepositoryFile.FromPath(Unique("lib://r{id}.txt"), settings);
            file.WriteAllText("1", Encoding.UTF8);
            file.WriteAllText("22", Encoding.UTF8);
            // Refresh reloads the file's info so Revision reflects both writes: 1, then 2.
            file.Refresh();
            Assert.Equal(2, file.FileInfo.Librarian.Revision);
            Assert.Equal("22", file.ReadAllText(Encoding.UTF8));

            file.Delete();
            Assert.False(file.Exists());
            // The deleted file no longer Exists but still counts for ExistsOrReserved, and
            // Undelete brings back its last text.
            Assert.True(file.ExistsOrReserved(null));
            file.Undelete(null);
            Assert.Equal("22", file.ReadAllText(Encoding.UTF8));
            // Undeleting a file that is not deleted throws.
            Assert.Throws<Seagull.Repository.Exceptions.RepositoryException>(() => file.Undelete(null));
        }
    }
}
