using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Seagull.Repository;
using Xunit;

namespace Seagull.Tests.Repository
{
    /// <summary>The watchers, made by RepositoryWatcher.CreateInstance, raise the changes a test makes in the folder.</summary>
    public class WatcherTests
    {
        private static string Leaf(string path)
        {
            string trimmed = (path ?? string.Empty).TrimEnd('/', '\\');
            return trimmed.Substring(trimmed.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }

        private static void Expect(BlockingCollection<string> events, string expected)
        {
            var seen = new List<string>();
            DateTime end = DateTime.Now.AddSeconds(20);
            string e;
            while (events.TryTake(out e, (int)Math.Max(0, (end - DateTime.Now).TotalMilliseconds)))
            {
                if (e == expected) return;
                seen.Add(e);
            }
            Assert.True(false, expected + " was not raised; raised: " + string.Join(", ", seen));
        }

        private static string Root(string uri)
        {
            CloudRepositoryTests.Init();
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            return uri == "local" ? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "w" + id)
                : uri == "ftp" ? string.Format("ftp://{0}:{1}@{2}:{3}/w{4}", Settings.Get("SEAGULL_FTP_USER", "seagullftp"), Settings.Get("SEAGULL_FTP_PASSWORD", "seagullftp"),
                    Settings.Get("SEAGULL_FTP_HOST", "127.0.0.1"), Settings.Get("SEAGULL_FTP_PORT", "2121"), id)
                : CloudRepositoryTests.Unique(uri);
        }

        /// <param name="renames">
        /// Whether a rename is raised as Renamed: Mono's FileSystemWatcher raises Deleted and Created, and an S3 rename
        /// (a copy) gives the object a new LastModified, so the S3 watcher sees a new object.
        /// </param>
        [Theory]
        [InlineData("local", false)]
        [InlineData("ftp", true)]
        [InlineData("webdav://{webdav}/w{id}", true)]
        [InlineData("onedrive://od/w{id}", true)]
        [InlineData("amazon://s3/us-east-1/w{id}", false)]
        public void RaisesCreatedChangedRenamedDeleted(string uri, bool renames)
        {
            string root = Root(uri);
            string separator = uri == "local" ? System.IO.Path.DirectorySeparatorChar.ToString() : "/";
            if (uri == "local")
                Directory.CreateDirectory(root);
            RepositoryFolder folder = Seagull.Repository.Repository.CreateInstance(root, null).RootFolder;
            folder.Create();
            var events = new BlockingCollection<string>();
            using (RepositoryWatcher watcher = RepositoryWatcher.CreateInstance(root, null))
            {
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size;
                watcher.Created += (s, e) => events.Add("Created " + Leaf(e.FullPath));
                watcher.Changed += (s, e) => events.Add("Changed " + Leaf(e.FullPath));
                watcher.Deleted += (s, e) => events.Add("Deleted " + Leaf(e.FullPath));
                watcher.Renamed += (s, e) => events.Add("Renamed " + Leaf(e.OldFullPath) + " " + Leaf(e.FullPath));
                watcher.Error += (s, e) => events.Add("Error " + e.Exception);
                watcher.EnableRaisingEvents = true;
                System.Threading.Thread.Sleep(1500);

                RepositoryFile file = RepositoryFile.FromPath(root + separator + "a.txt", null);
                file.WriteAllText("1", Encoding.UTF8);
                Expect(events, "Created a.txt");
                file.WriteAllText("22", Encoding.UTF8);
                Expect(events, "Changed a.txt");
                file.Rename("b.txt");
                Expect(events, renames ? "Renamed a.txt b.txt" : "Created b.txt");
                RepositoryFile.FromPath(root + separator + "b.txt", null).Delete();
                Expect(events, "Deleted b.txt");
            }
            folder.Delete(true);
        }

        /// <summary>With IncludeSubdirectories the polling watchers follow subfolders by their own URIs.</summary>
        [Theory]
        [InlineData("ftp")]
        [InlineData("webdav://{webdav}/w{id}")]
        [InlineData("amazon://s3/us-east-1/w{id}")]
        public void RaisesChangesInSubfolders(string uri)
        {
            string root = Root(uri);
            Seagull.Repository.Repository.CreateInstance(root, null).RootFolder.Create();
            RepositoryFolder sub = Seagull.Repository.Repository.CreateInstance(root + "/sub", null).RootFolder;
            sub.Create();
            var events = new BlockingCollection<string>();
            using (RepositoryWatcher watcher = RepositoryWatcher.CreateInstance(root, null))
            {
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size;
                watcher.IncludeSubdirectories = true;
                watcher.Created += (s, e) => events.Add("Created " + Leaf(e.FullPath));
                watcher.Error += (s, e) => events.Add("Error " + e.Exception);
                watcher.EnableRaisingEvents = true;
                System.Threading.Thread.Sleep(1500);
                RepositoryFile.FromPath(root + "/sub/x.txt", null).WriteAllText("x", Encoding.UTF8);
                Expect(events, "Created x.txt");
            }
            Seagull.Repository.Repository.CreateInstance(root, null).RootFolder.Delete(true);
        }
    }
}
