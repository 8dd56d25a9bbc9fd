/*
 * Registers the repository command, which strips an optional --key option and then dispatches on a
 * verb. Most verbs act on a RepositoryFolder or RepositoryFile built from the URI and one settings
 * object. Copy and move instead pair two FileTargets whose file systems FileSystemOf picks from
 * each path's prefix. Text is read and written as UTF-8 without a byte order mark, and each verb
 * that completes returns 0.
 */
using System;
using System.Linq;
using System.Text;
using Seagull.Framework.Encryption;
using Seagull.Repository;
using Seagull.Repository.FileTargets;
using RepositoryPath = Seagull.Repository.Path;

namespace Program
{
    internal static partial class Program
    {
        /// <summary>
        /// Field initializers in the parts of a partial class run in no set order, which is why
        /// AddCommand creates the dictionary on first use. The argument text here is what Usage
        /// prints for this command.
        /// </summary>
        private static readonly bool _repositoryAdded = AddCommand("repository",
            "list|read|write|append|copy|move|rename|delete|mkdir <uri> [text|destination|new name] [--key <private key file>]", Repository);

        /// <summary>Runs a job on a repository (004): local paths, file://, ftp://, sftp://, lib://, webdav://, amazon://, dropbox://, onedrive://, cloud://.</summary>
        private static int Repository(string[] args)
        {
            // Only the first --key counts, and the word after it is the key file; when --key is
            // last, keyFile stays null.
            int keyIndex = Array.IndexOf(args, "--key");
            string keyFile = keyIndex >= 0 && keyIndex + 1 < args.Length ? args[keyIndex + 1] : null;
            if (keyIndex >= 0) args = args.Where((a, i) => i != keyIndex && i != keyIndex + 1).ToArray();
            if (args.Length < 2) return Usage("repository");
            string verb = args[0], uri = args[1], argument = args.Length > 2 ? args[2] : null;
            var settings = new RepositorySettings();
            // The settings carry the key file to every folder and file built below, while copy and
            // move pass it to FileSystemOf instead.
            settings.Authorization.PublicKeyFile = keyFile;
            switch (verb)
            {
                case "list":
                    RepositoryFolder folder = RepositoryFolder.FromPath(uri, settings);
                    foreach (RepositoryFolder child in folder.GetFolders()) Console.WriteLine(child.Name + "/");
                    foreach (RepositoryFile file in folder.GetFiles()) Console.WriteLine(file.Name + "\t" + file.FileInfo.Length);
                    return 0;
                case "read":
                    Console.Write(RepositoryFile.FromPath(uri, settings).ReadAllText(new UTF8Encoding(false)));
                    return 0;
                case "write":
                    // With no text given, the file is written with empty text instead of the
                    // command failing.
                    RepositoryFile.FromPath(uri, settings).WriteAllText(argument ?? string.Empty, new UTF8Encoding(false));
                    return 0;
                case "append":
                    RepositoryFile.FromPath(uri, settings).AppendText(argument ?? string.Empty, new UTF8Encoding(false));
                    return 0;
                case "copy":
                case "move":
                    if (argument == null) return Usage("repository");
                    var source = new FileTarget { FileSystem = FileSystemOf(uri, keyFile), Path = uri };
                    var destination = new FileTarget { FileSystem = FileSystemOf(argument, keyFile), Path = argument };
                    if (verb == "copy") FileTarget.Copy(source, destination, true, null);
                    else FileTarget.Move(source, destination, true, null);
                    return 0;
                case "rename":
                    if (argument == null) return Usage("repository");
                    // A bare new name with no scheme and no root is joined to the source's
                    // directory, so renaming /a/b.txt to c.txt targets /a/c.txt. A URI or rooted
                    // path is passed as it stands.
                    if (!argument.Contains("://") && !System.IO.Path.IsPathRooted(argument))
                        argument = RepositoryPath.Combine(RepositoryPath.GetDirectory(uri), argument);
                    Console.WriteLine(RepositoryFile.FromPath(uri, settings).Rename(argument));
                    return 0;
                case "delete":
                    // A folder first: some file classes (Dropbox) also find folders, some (S3) refuse a bucket;
                    // a WebDAV server may refuse to list a file as a folder.
                    RepositoryFolder folderToDelete = RepositoryFolder.FromPath(uri, settings);
                    bool isFolder;
                    // Any exception from Exists counts as "not a folder", so the command falls
                    // through to deleting a file.
                    try { isFolder = folderToDelete.Exists(); }
                    catch (Exception) { isFolder = false; }
                    if (isFolder) folderToDelete.Delete(true);
                    else RepositoryFile.FromPath(uri, settings).Delete();
                    return 0;
                case "mkdir":
                    RepositoryFolder.FromPath(uri, settings).Create();
                    return 0;
                default:
                    return Usage("repository");
            }
        }

        /// <summary>The file system a path lies in, with the host and credentials its URI names.</summary>
        private static FileSystem FileSystemOf(string path, string keyFile)
        {
            // Only FTP and SFTP URIs reach the host parsing below; any other path without the lib
            // or cloud forms, including a plain local path, gets a LocalFileSystem.
            if (RepositoryPath.HasLibPrefix(path)) return new LibrarianFileSystem();
            if (CloudFileSystemOf(path) is FileSystem cloud) return cloud;
            if (!RepositoryPath.HasFTPPrefix(path) && !RepositoryPath.HasSFTPPrefix(path)) return new LocalFileSystem();
            var uri = new Uri(path);
            string[] user = Uri.UnescapeDataString(uri.UserInfo).Split(new[] { ':' }, 2);
            HostedFileSystem fileSystem = RepositoryPath.HasFTPPrefix(path) ? (HostedFileSystem)new FTPFileSystem() : new SFTPFileSystem { PublicKeyFile = keyFile };
            fileSystem.Host = uri.Host;
            if (uri.Port > 0) fileSystem.Port = uri.Port;
            fileSystem.UserName = user[0];
            fileSystem.Password = new EncryptedString(user.Length > 1 ? user[1] : null);
            return fileSystem;
        }
    }
}
