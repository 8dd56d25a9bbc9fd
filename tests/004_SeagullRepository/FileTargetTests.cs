using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Seagull.Framework.Collections;
using Seagull.Framework.Encryption;
using Seagull.Repository.Exceptions;
using Seagull.Repository.FileTargets;
using Xunit;

namespace Seagull.Tests.Repository
{
    /// <summary>File targets: copy and move across file systems (local, FTP, SFTP) and their XML form.</summary>
    public class FileTargetTests
    {
        private static FileTarget Target(string path)
        {
            var uri = new Uri(path, UriKind.RelativeOrAbsolute);
            if (!uri.IsAbsoluteUri || uri.IsFile)
                return new FileTarget { Path = path };
            string[] user = uri.UserInfo.Split(':');
            HostedFileSystem fileSystem = uri.Scheme == "ftp" ? (HostedFileSystem)new FTPFileSystem() : new SFTPFileSystem();
            fileSystem.Host = uri.Host;
            fileSystem.Port = uri.Port;
            fileSystem.UserName = user[0];
            fileSystem.Password = new EncryptedString(user[1]);
            return new FileTarget { FileSystem = fileSystem, Path = path };
        }

        [Fact]
        public void FileTarget_CopyAndMoveAcrossFileSystems()
        {
            string local = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "seagull-target-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(local);
            string ftp = FtpRepositoryTests.NewFolder(), sftp = SftpRepositoryTests.NewFolder();
            File.WriteAllText(System.IO.Path.Combine(local, "a.txt"), "across");
            File.WriteAllText(System.IO.Path.Combine(local, "empty.txt"), "");

            FileTarget.Copy(Target(System.IO.Path.Combine(local, "a.txt")), Target(ftp + "/a.txt"), false, null);
            FileTarget.Move(Target(ftp + "/a.txt"), Target(sftp + "/a.txt"), false, null);
            Assert.False(Target(ftp + "/a.txt").Exists);
            Target(sftp + "/a.txt").Copy(Target(System.IO.Path.Combine(local, "b.txt")), false);
            Assert.Equal("across", File.ReadAllText(System.IO.Path.Combine(local, "b.txt")));

            FileTarget.Copy(Target(System.IO.Path.Combine(local, "empty.txt")), Target(ftp + "/empty.txt"), false, null);
            Assert.Empty(Target(ftp + "/empty.txt").ReadBytes());
            Assert.Throws<RepositoryFileAlreadyExistsException>(() => FileTarget.Copy(Target(System.IO.Path.Combine(local, "a.txt")), Target(sftp + "/a.txt"), false, null));
            Directory.Delete(local, true);
        }

        [Fact]
        public void FileTarget_XmlRoundTrip()
        {
            var target = new FileTarget
            {
                FileSystem = new SFTPFileSystem { Host = "sftp.example", Port = 2222, UserName = "user", Password = new EncryptedString("secret"), PublicKeyFile = "/keys/id" },
                Path = "sftp://sftp.example:2222/labels/a.btw",
            };
            var serializer = new XmlSerializer(typeof(FileTarget));
            var xml = new StringWriter();
            serializer.Serialize(xml, target);
            Assert.Contains("FileSystem.SFTP", xml.ToString());
            Assert.DoesNotContain("secret", xml.ToString());

            var read = (FileTarget)serializer.Deserialize(new StringReader(xml.ToString()));
            var fileSystem = Assert.IsType<SFTPFileSystem>(read.FileSystem);
            Assert.Equal(target.Path, read.Path);
            Assert.Equal("secret", fileSystem.Password.Value);
            Assert.Equal("/keys/id", fileSystem.Settings.Authorization.PublicKeyFile);
            Assert.True(FileTarget.IsSameFileSystem(target, read));
            Assert.False(FileTarget.IsSameFileSystem(target, new FileTarget()));
        }

        [Fact]
        public void FileTarget_PathsAndVariablesMustMatchTheFileSystem()
        {
            var ftpTarget = new FileTarget { FileSystem = new FTPFileSystem { Host = "h" }, Path = "/tmp/not-ftp.txt" };
            Assert.Throws<RepositoryException>(() => ftpTarget.File);

            var variable = new FileTarget { FileSystem = new VariableFileSystem { Reference = "Output" }, Path = "ftp://h/a.txt" };
            Assert.Throws<RepositoryException>(() => variable.ResolveFileSystem(new DynamicConcurrentDictionary()));
            var variables = new DynamicConcurrentDictionary();
            variables["output"] = new FTPFileSystem { Host = "h" };
            Assert.IsType<FTPFileSystem>(variable.ResolveFileSystem(variables).FileSystem);
        }
    }
}
