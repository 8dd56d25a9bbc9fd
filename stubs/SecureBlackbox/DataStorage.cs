// Stand-in for SecureBlackbox's SBDataStorage and SBDropboxDataStorage (the Dropbox data storage; the service can't be
// had): a TElDropboxDataStorage keeps the account's files in a local folder, which Seagull.CloudStorage's
// SeagullDropboxClient stand-in names. A storage path is "/folder/file.txt".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SBDataStorage
{
    public class TElCustomDataStorageObject
    {
    }

    public class TElDataStorageObjectList
    {
        public List<TElCustomDataStorageObject> Objects { get; } = new List<TElCustomDataStorageObject>();

        public int Count
        {
            get { return Objects.Count; }
        }
    }

    /// <summary>Encrypts the stored data; the local storage keeps it as it is.</summary>
    public class TElDataStorageSecurityHandler
    {
    }
}

namespace SBDropboxDataStorage
{
    using SBDataStorage;

    /// <summary>The files of one account, kept in a local folder.</summary>
    public class TElDropboxDataStorage
    {
        public TElDropboxDataStorage(string rootFolder)
        {
            RootFolder = rootFolder;
        }

        public string RootFolder { get; private set; }

        internal string Local(string path)
        {
            string relative = (path ?? string.Empty).Trim('/');
            return relative.Length == 0 ? RootFolder : Path.Combine(RootFolder, relative.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>The file or folder at the path, or null.</summary>
        public TElDropboxDataStorageObject AcquireObject(string path)
        {
            string local = Local(path);
            if (File.Exists(local)) return new TElDropboxDataStorageFile(this, path);
            if (Directory.Exists(local)) return new TElDropboxDataStorageFolder(this, path);
            return null;
        }

        /// <summary>Creates an empty file.</summary>
        public TElDropboxDataStorageFile CreateObject(string path)
        {
            File.WriteAllBytes(Local(path), new byte[0]);
            return new TElDropboxDataStorageFile(this, path);
        }

        public TElDropboxDataStorageFolder CreateFolder(string path)
        {
            Directory.CreateDirectory(Local(path));
            return new TElDropboxDataStorageFolder(this, path);
        }

        public bool ObjectExists(string path)
        {
            return File.Exists(Local(path)) || Directory.Exists(Local(path));
        }

        public bool FolderExists(string path)
        {
            return Directory.Exists(Local(path));
        }

        public void DeleteObject(string path)
        {
            TElDropboxDataStorageObject obj = AcquireObject(path);
            if (obj == null) throw new FileNotFoundException(path + " was not found.", path);
            ((TElDropboxDataStorageFileSystemObject)obj).Delete();
        }

        /// <summary>Fills the list with the folder's files and folders.</summary>
        public void List(string path, TElDataStorageObjectList list)
        {
            string local = Local(path);
            if (!Directory.Exists(local)) throw new DirectoryNotFoundException(path + " was not found.");
            string folder = "/" + (path ?? string.Empty).Trim('/');
            foreach (string entry in Directory.GetFileSystemEntries(local).OrderBy(e => e))
                list.Objects.Add(AcquireObject(folder.TrimEnd('/') + "/" + Path.GetFileName(entry)));
        }
    }

    public class TElDropboxDataStorageObject : TElCustomDataStorageObject
    {
    }

    /// <summary>A file or folder of the storage.</summary>
    public class TElDropboxDataStorageFileSystemObject : TElDropboxDataStorageObject
    {
        internal readonly TElDropboxDataStorage Storage;

        internal TElDropboxDataStorageFileSystemObject(TElDropboxDataStorage storage, string path)
        {
            Storage = storage;
            PathDisplay = "/" + path.Trim('/');
        }

        public string PathDisplay { get; private set; }

        public string Name
        {
            get { return PathDisplay.Substring(PathDisplay.LastIndexOf('/') + 1); }
        }

        internal string LocalPath
        {
            get { return Storage.Local(PathDisplay); }
        }

        /// <summary>Moves the object to a new storage path.</summary>
        public void Rename(string newPath)
        {
            if (this is TElDropboxDataStorageFolder) Directory.Move(LocalPath, Storage.Local(newPath));
            else File.Move(LocalPath, Storage.Local(newPath));
            PathDisplay = "/" + newPath.Trim('/');
        }

        public void Delete()
        {
            if (this is TElDropboxDataStorageFolder) Directory.Delete(LocalPath, true);
            else File.Delete(LocalPath);
        }
    }

    public class TElDropboxDataStorageFile : TElDropboxDataStorageFileSystemObject
    {
        internal TElDropboxDataStorageFile(TElDropboxDataStorage storage, string path) : base(storage, path)
        {
        }

        public long Size
        {
            get { return new FileInfo(LocalPath).Length; }
        }

        public DateTime ServerModified
        {
            get { return File.GetLastWriteTime(LocalPath); }
        }

        public void Read(Stream stream)
        {
            using (var file = File.OpenRead(LocalPath))
                file.CopyTo(stream);
        }

        /// <summary>Replaces the file's content with the stream's.</summary>
        public void Write(Stream stream, TElDataStorageSecurityHandler handler)
        {
            using (var file = File.Create(LocalPath))
                stream.CopyTo(file);
        }

        public void Copy(string destinationPath, TElDataStorageSecurityHandler handler)
        {
            File.Copy(LocalPath, Storage.Local(destinationPath));
        }
    }

    public class TElDropboxDataStorageFolder : TElDropboxDataStorageFileSystemObject
    {
        internal TElDropboxDataStorageFolder(TElDropboxDataStorage storage, string path) : base(storage, path)
        {
        }
    }
}
