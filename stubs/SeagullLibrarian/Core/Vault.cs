// Stand-in for Seagull.Librarian.Core.Vault (the Librarian vault server, which can't be had): the vault is a local
// folder named by the setting SEAGULL_LIBRARIAN_VAULT (default ~/.seagull/vault). lib://a/b.btw is the file a/b.btw
// there; its revision, comment, state, published and deleted flags are kept in a/.vault/b.btw.meta and its earlier
// revisions in a/.vault/b.btw.<revision>. Folders are plain folders. Without a Published workflow state (see Workflow)
// every file counts as published.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IOPath = System.IO.Path;

namespace Seagull.Librarian.Core
{
    public static class Vault
    {
        private const string Prefix = "lib://";
        private const string MetaFolder = ".vault";

        /// <summary>The vault folder.</summary>
        public static string ConnectionString
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("SEAGULL_LIBRARIAN_VAULT");
                if (string.IsNullOrEmpty(root))
                    root = IOPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".seagull", "vault");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        public static bool Exists(string path, VaultItem filter)
        {
            VaultItem item = Load(path);
            return item != null && Matches(item, filter);
        }

        public static VaultItem Get(string path, VaultItem.Property property)
        {
            return Get(path, new[] { property }, null);
        }

        /// <summary>The item (its data too when FileData is asked), if it matches the filter; else a VaultException.</summary>
        public static VaultItem Get(string path, VaultItem.Property[] properties, VaultItem filter)
        {
            VaultItem item = Load(path);
            if (item == null || !Matches(item, filter))
                throw new VaultException("The vault item '" + path + "' was not found.");
            if (!item.IsDirectory && properties.Contains(VaultItem.Property.FileData))
                item.FileData = ReadData(path, filter != null && filter.ContainsKey(VaultItem.Property.Revision) ? filter.Revision : item.Revision);
            return item;
        }

        /// <summary>Writes the item's data (the filter's revision, if it names one) to a local file.</summary>
        public static void Get(string path, string localFile, VaultItem filter)
        {
            VaultItem item = Get(path, new VaultItem.Property[0], filter);
            File.WriteAllBytes(localFile, ReadData(path, filter != null && filter.ContainsKey(VaultItem.Property.Revision) ? filter.Revision : item.Revision));
        }

        /// <summary>Checks a file in: a new file gets revision 1, an existing one its next revision.</summary>
        public static void Put(string path, VaultItem item, PutFlags flags = PutFlags.Normal)
        {
            string local = Local(path);
            VaultItem existing = Load(path);
            if (existing != null && (existing.IsDirectory || (!existing.IsDeleted && (flags & PutFlags.DontOverwrite) != 0)))
                throw new VaultException("The vault item '" + path + "' already exists.");
            if (!Directory.Exists(IOPath.GetDirectoryName(local)))
                throw new VaultException("The vault folder of '" + path + "' does not exist.");
            int revision = 1;
            if (existing != null)
            {
                revision = existing.Revision + 1;
                File.Copy(local, MetaFile(local, "." + existing.Revision), true);
            }
            File.WriteAllBytes(local, item.FileData ?? new byte[0]);
            var meta = new Dictionary<string, string>
            {
                { "Revision", revision.ToString() },
                { "Comment", item.Comment ?? string.Empty },
                { "State", item.State ?? string.Empty },
                { "IsPublished", item.IsPublished.ToString() },
                { "IsDeleted", false.ToString() },
                { "UserName", Environment.UserName },
                { "Computer", Environment.MachineName },
            };
            WriteMeta(local, meta);
        }

        /// <summary>Replaces the data of the current revision ("lib://path?revision").</summary>
        public static void Update(string pathAndRevision, byte[] data)
        {
            string path = pathAndRevision.Split('?')[0];
            if (Load(path) == null)
                throw new VaultException("The vault item '" + path + "' was not found.");
            File.WriteAllBytes(Local(path), data);
        }

        /// <summary>Deletes a folder, or marks a file deleted (until it is purged).</summary>
        public static void Delete(string path, string comment = null)
        {
            string local = Local(path);
            VaultItem item = Load(path);
            if (item == null)
                throw new VaultException("The vault item '" + path + "' was not found.");
            if (item.IsDirectory)
            {
                Directory.Delete(local, true);
                return;
            }
            var meta = ReadMeta(local);
            meta["IsDeleted"] = true.ToString();
            if (comment != null) meta["Comment"] = comment;
            WriteMeta(local, meta);
        }

        public static void Undelete(string path)
        {
            string local = Local(path);
            var meta = ReadMeta(local);
            meta["IsDeleted"] = false.ToString();
            WriteMeta(local, meta);
        }

        /// <summary>Removes a file with its revisions for good.</summary>
        public static void Purge(string path)
        {
            string local = Local(path);
            if (File.Exists(local)) File.Delete(local);
            string metaFolder = IOPath.Combine(IOPath.GetDirectoryName(local), MetaFolder);
            if (Directory.Exists(metaFolder))
                foreach (string file in Directory.GetFiles(metaFolder, IOPath.GetFileName(local) + ".*"))
                    File.Delete(file);
        }

        public static void Rename(string path, string newPath, string comment)
        {
            string local = Local(path), newLocal = Local(newPath);
            VaultItem item = Load(path);
            if (item == null)
                throw new VaultException("The vault item '" + path + "' was not found.");
            if (Load(newPath) != null)
                throw new VaultException("The vault item '" + newPath + "' already exists.");
            if (item.IsDirectory)
            {
                Directory.Move(local, newLocal);
                return;
            }
            Directory.CreateDirectory(IOPath.Combine(IOPath.GetDirectoryName(newLocal), MetaFolder));
            File.Move(local, newLocal);
            string metaFolder = IOPath.Combine(IOPath.GetDirectoryName(local), MetaFolder);
            foreach (string file in Directory.GetFiles(metaFolder, IOPath.GetFileName(local) + ".*"))
                File.Move(file, MetaFile(newLocal, IOPath.GetFileName(file).Substring(IOPath.GetFileName(local).Length)));
            var meta = ReadMeta(newLocal);
            meta["Comment"] = comment ?? string.Empty;
            WriteMeta(newLocal, meta);
        }

        /// <summary>The local vault keeps no access lists: an existing item allows everything.</summary>
        public static bool HasPermissions(string path, Enum permission)
        {
            return Load(path) != null;
        }

        public static bool HasPermissionsForParent(string path, Enum permission)
        {
            return Directory.Exists(IOPath.GetDirectoryName(Local(path)));
        }

        public static IEnumerable<VaultItem> GetDirectoryListing(string path, ListingFlags flags, VaultItem.Property[] properties)
        {
            string local = Local(path);
            if (!Directory.Exists(local))
                throw new VaultException("The vault folder '" + path + "' was not found.");
            var items = new List<VaultItem>();
            if ((flags & ListingFlags.ShowDir) != 0)
                foreach (string dir in Directory.GetDirectories(local).OrderBy(d => d))
                    if (IOPath.GetFileName(dir) != MetaFolder)
                        items.Add(Load(Combine(path, IOPath.GetFileName(dir))));
            if ((flags & ListingFlags.ShowFile) != 0)
                foreach (string file in Directory.GetFiles(local).OrderBy(f => f))
                {
                    VaultItem item = Load(Combine(path, IOPath.GetFileName(file)));
                    if (((flags & ListingFlags.NoRecycleBin) != 0 && item.IsDeleted) || ((flags & ListingFlags.OnlyPublished) != 0 && !item.IsPublished))
                        continue;
                    items.Add(item);
                }
            return items;
        }

        public static VaultItem MakeDirectory(string path, VaultItem.Property[] properties)
        {
            if (Load(path) != null)
                throw new VaultException("The vault item '" + path + "' already exists.");
            Directory.CreateDirectory(Local(path));
            return Load(path);
        }

        private static string Combine(string folder, string name)
        {
            string trimmed = folder.TrimEnd('/');
            return (trimmed.Length + 1 < Prefix.Length ? Prefix : trimmed + "/") + name;
        }

        private static string Local(string path)
        {
            string relative = path.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase) ? path.Substring(Prefix.Length) : path;
            relative = relative.Trim('/');
            return relative.Length == 0 ? ConnectionString : IOPath.Combine(ConnectionString, relative.Replace('/', IOPath.DirectorySeparatorChar));
        }

        private static string MetaFile(string local, string suffix)
        {
            return IOPath.Combine(IOPath.GetDirectoryName(local), MetaFolder, IOPath.GetFileName(local) + suffix);
        }

        private static VaultItem Load(string path)
        {
            string local = Local(path);
            var item = new VaultItem { Path = path, Name = path.TrimEnd('/').Length + 1 <= Prefix.Length ? string.Empty : path.TrimEnd('/').Substring(path.TrimEnd('/').LastIndexOf('/') + 1) };
            if (Directory.Exists(local))
            {
                var info = new DirectoryInfo(local);
                item.IsDirectory = true;
                item.Created = info.CreationTime;
                item.Modified = info.LastWriteTime;
                return item;
            }
            if (!File.Exists(local))
                return null;
            var file = new FileInfo(local);
            var meta = ReadMeta(local);
            string value;
            item.IsDirectory = false;
            item.Size = file.Length;
            item.Created = file.CreationTime;
            item.Modified = file.LastWriteTime;
            item.Revision = item.HeadRevision = meta.TryGetValue("Revision", out value) ? int.Parse(value) : 1;
            item.Comment = meta.TryGetValue("Comment", out value) ? value : string.Empty;
            item.State = meta.TryGetValue("State", out value) ? value : string.Empty;
            item.IsPublished = !new Workflow().HasPublishedWorkflowState || (meta.TryGetValue("IsPublished", out value) && bool.Parse(value));
            item.IsDeleted = meta.TryGetValue("IsDeleted", out value) && bool.Parse(value);
            item.UserName = meta.TryGetValue("UserName", out value) ? value : string.Empty;
            item.Computer = meta.TryGetValue("Computer", out value) ? value : string.Empty;
            return item;
        }

        private static bool Matches(VaultItem item, VaultItem filter)
        {
            if (filter == null)
                return !item.IsDeleted;
            return (!filter.ContainsKey(VaultItem.Property.IsDirectory) || filter.IsDirectory == item.IsDirectory)
                && (!filter.ContainsKey(VaultItem.Property.IsDeleted) || filter.IsDeleted == item.IsDeleted)
                && (!filter.ContainsKey(VaultItem.Property.IsPublished) || item.IsDirectory || filter.IsPublished == item.IsPublished)
                && (!filter.ContainsKey(VaultItem.Property.Revision) || (filter.Revision >= 1 && filter.Revision <= item.Revision));
        }

        private static byte[] ReadData(string path, int revision)
        {
            string local = Local(path);
            VaultItem item = Load(path);
            return revision == item.Revision ? File.ReadAllBytes(local) : File.ReadAllBytes(MetaFile(local, "." + revision));
        }

        private static Dictionary<string, string> ReadMeta(string local)
        {
            var meta = new Dictionary<string, string>();
            string file = MetaFile(local, ".meta");
            if (File.Exists(file))
                foreach (string line in File.ReadAllLines(file))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0) meta[line.Substring(0, equals)] = line.Substring(equals + 1);
                }
            return meta;
        }

        private static void WriteMeta(string local, Dictionary<string, string> meta)
        {
            Directory.CreateDirectory(IOPath.Combine(IOPath.GetDirectoryName(local), MetaFolder));
            File.WriteAllLines(MetaFile(local, ".meta"), meta.Select(p => p.Key + "=" + p.Value.Replace("\n", " ")));
        }
    }
}
