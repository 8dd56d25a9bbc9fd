// Stand-in for Seagull.CloudStorage.OneDrive (the OneDrive client; the service can't be had): the account's files
// are kept in a local folder (see LocalAccountFolder). A service path is "/folder/file.pdf".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Seagull.CloudStorage.OneDrive
{
    public class SeagullOneDriveClient
    {
        public string AccountName { get; set; }

        internal string Root
        {
            get { return LocalAccountFolder.Get("onedrive", AccountName); }
        }

        public static string GetAccountNameFromUriString(string uri)
        {
            return LocalAccountFolder.AccountName(uri);
        }

        /// <summary>The folder part of a service path ("/a/b.pdf" gives "/a").</summary>
        public static string GetDirectoryName(string path)
        {
            int index = path.LastIndexOf('/');
            return index <= 0 ? "/" : path.Substring(0, index);
        }

        /// <summary>The parent of a folder's service path ("/a/b/" gives "/a").</summary>
        public static string GetParentDirectoryName(string path)
        {
            return GetDirectoryName(path.TrimEnd('/'));
        }

        /// <summary>The file; a missing one is created (empty) if asked, else FileNotFoundException.</summary>
        public SeagullOneDriveFile GetFile(string path, bool create)
        {
            string local = LocalAccountFolder.Combine(Root, path);
            if (!File.Exists(local))
            {
                if (!create) throw new FileNotFoundException(path + " was not found.", path);
                File.WriteAllBytes(local, new byte[0]);
            }
            return new SeagullOneDriveFile(this, path);
        }

        /// <summary>The folder; a missing one is created if asked, else DirectoryNotFoundException.</summary>
        public SeagullOneDriveFolder GetFolder(string path, bool create)
        {
            string local = LocalAccountFolder.Combine(Root, path);
            if (!Directory.Exists(local))
            {
                if (!create) throw new DirectoryNotFoundException(path + " was not found.");
                Directory.CreateDirectory(local);
            }
            return new SeagullOneDriveFolder(this, path);
        }

        public SeagullOneDriveFolder CreateFolder(string path)
        {
            return GetFolder(path, true);
        }

        /// <summary>Copies a file; an existing destination without overwrite gives IOException("File Exists").</summary>
        public SeagullOneDriveFile CopyFileTo(SeagullOneDriveFile file, string destinationPath, bool overwrite)
        {
            string destination = LocalAccountFolder.Combine(Root, destinationPath);
            if (File.Exists(destination) && !overwrite) throw new IOException("File Exists");
            File.Copy(file.LocalPath, destination, overwrite);
            return new SeagullOneDriveFile(this, destinationPath);
        }

        public void MoveFolderTo(SeagullOneDriveFolder folder, string destinationPath)
        {
            Directory.Move(folder.LocalPath, LocalAccountFolder.Combine(Root, destinationPath));
            folder.Path = "/" + destinationPath.Trim('/');
        }
    }

    /// <summary>A file or folder of the account, with its size and times as they were when it was read (as the service's objects).</summary>
    public class SeagullOneDriveObject
    {
        protected readonly SeagullOneDriveClient Client;

        internal SeagullOneDriveObject(SeagullOneDriveClient client, string path)
        {
            Client = client;
            Path = "/" + path.Trim('/');
            Read();
        }

        /// <summary>Reads the size and times of the local file or folder.</summary>
        internal void Read()
        {
            Size = File.Exists(LocalPath) ? new FileInfo(LocalPath).Length : 0;
            UpdatedTime = File.GetLastWriteTime(LocalPath);
            CreatedTime = File.GetCreationTime(LocalPath);
        }

        public string Path { get; internal set; }

        public string Name
        {
            get { return Path.Substring(Path.LastIndexOf('/') + 1); }
        }

        internal string LocalPath
        {
            get { return LocalAccountFolder.Combine(Client.Root, Path); }
        }

        public long Size { get; private set; }

        public DateTime UpdatedTime { get; private set; }

        public DateTime CreatedTime { get; private set; }
    }

    public class SeagullOneDriveFile : SeagullOneDriveObject
    {
        internal SeagullOneDriveFile(SeagullOneDriveClient client, string path) : base(client, path)
        {
        }

        public void Read(Stream stream)
        {
            using (var file = File.OpenRead(LocalPath))
                file.CopyTo(stream);
        }

        /// <summary>Replaces the file's content with the stream's.</summary>
        public void Write(Stream stream)
        {
            using (var file = File.Create(LocalPath))
                stream.CopyTo(file);
            Read();
        }

        /// <summary>Renames the file (a name, a service path or a URI); an existing target without overwrite gives IOException("File Exists").</summary>
        public void Rename(string newName, bool overwrite)
        {
            string path = newName.Contains("://") ? new Uri(newName).LocalPath
                : newName.StartsWith("/") ? newName : SeagullOneDriveClient.GetDirectoryName(Path).TrimEnd('/') + "/" + newName;
            string destination = LocalAccountFolder.Combine(Client.Root, path);
            if (File.Exists(destination))
            {
                if (!overwrite) throw new IOException("File Exists");
                File.Delete(destination);
            }
            File.Move(LocalPath, destination);
            Path = "/" + path.Trim('/');
            Read();
        }

        public void Delete()
        {
            File.Delete(LocalPath);
        }
    }

    public class SeagullOneDriveFolder : SeagullOneDriveObject
    {
        internal SeagullOneDriveFolder(SeagullOneDriveClient client, string path) : base(client, path)
        {
        }

        /// <summary>The number of items in the folder.</summary>
        public int Count
        {
            get { return Directory.GetFileSystemEntries(LocalPath).Length; }
        }

        public List<SeagullOneDriveFolder> ListFolders()
        {
            return Directory.GetDirectories(LocalPath).OrderBy(d => d).Select(d => new SeagullOneDriveFolder(Client, Path.TrimEnd('/') + "/" + System.IO.Path.GetFileName(d))).ToList();
        }

        public List<SeagullOneDriveFile> ListFiles()
        {
            return Directory.GetFiles(LocalPath).OrderBy(f => f).Select(f => new SeagullOneDriveFile(Client, Path.TrimEnd('/') + "/" + System.IO.Path.GetFileName(f))).ToList();
        }

        public void Delete()
        {
            Directory.Delete(LocalPath, true);
        }
    }
}
