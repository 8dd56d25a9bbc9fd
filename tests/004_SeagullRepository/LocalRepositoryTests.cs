using System;
using System.IO;
using System.Linq;
using System.Text;
using Seagull.Repository;
using Seagull.Repository.Exceptions;
using Xunit;

namespace Seagull.Tests.Repository
{
    /// <summary>The local disk repository (paths and file:// URIs).</summary>
    public class LocalRepositoryTests : IDisposable
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);
        private readonly string _root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "seagull-local-" + Guid.NewGuid().ToString("N"));
        private readonly string _currentDirectory = Directory.GetCurrentDirectory();

        public LocalRepositoryTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private string In(string name)
        {
            return System.IO.Path.Combine(_root, name);
        }

        [Fact]
        public void Local_WriteAppendReadListCopyRenameMoveDelete()
        {
            RepositoryFile file = RepositoryFile.FromPath(In("a.txt"), null);
            file.WriteAllText("hello", Utf8);
            file.AppendText(" world", Utf8);
            Assert.Equal("hello world", RepositoryFile.FromPath("file://" + In("a.txt"), null).ReadAllText(Utf8));

            RepositoryFolder sub = RepositoryFolder.FromPath(In("sub"), null);
            sub.Create();
            file.CopyTo(In("sub/b.txt"), false);
            RepositoryFolder root = RepositoryFolder.FromPath(_root, null);
            Assert.Equal(new[] { "sub" }, root.GetFolders().Select(f => f.Name));
            Assert.Equal(new[] { "b.txt" }, sub.GetFiles("*.txt").Select(f => f.Name));

            RepositoryFile copy = RepositoryFile.FromPath(In("sub/b.txt"), null);
            Assert.Equal(In("sub/c.txt"), copy.Rename("c.txt"));
            copy.MoveTo(In("d.txt"), false);
            file.Delete();
            sub.Delete(true);
            Assert.Equal(new[] { "d.txt" }, root.GetFiles().Select(f => f.Name));
            Assert.Equal(11, root.GetFiles()[0].FileInfo.Length);
        }

        [Fact]
        public void Local_EmptyFileRenameAndCopyRules()
        {
            RepositoryFile empty = RepositoryFile.FromPath(In("empty.txt"), null);
            empty.WriteAllBytes(new byte[0]);
            Assert.Empty(empty.ReadAllBytes());

            Directory.CreateDirectory(In("other"));
            Assert.Throws<RepositoryException>(() => empty.Rename(In("other/empty.txt")));
            RepositoryFile.FromPath(In("taken.txt"), null).WriteAllText("x", Utf8);
            Assert.ThrowsAny<IOException>(() => empty.CopyTo(In("taken.txt"), false));
            Assert.Equal(_currentDirectory, Directory.GetCurrentDirectory()); // a copy that throws leaves the current directory as it was
            Assert.Throws<RepositoryFileNotFoundException>(() => RepositoryFile.FromPath(In("missing.txt"), null).Refresh());
        }
    }
}
