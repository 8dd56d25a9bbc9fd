// Stand-in for Seagull.Librarian.Core.VaultItem (an item of the Librarian vault): its properties, and which of them
// are set (a filter only tests the properties set on it).
using System;
using System.Collections.Generic;

namespace Seagull.Librarian.Core
{
    public class VaultItem
    {
        public enum Property { Name, Path, Comment, FileData, PreviewData, IsDirectory, IsDeleted, IsPublished, Revision, HeadRevision, State, UserName, Computer, LockUser, Action, ItemID, Size, Created, Modified }

        private readonly Dictionary<Property, object> _values = new Dictionary<Property, object>();

        public bool ContainsKey(Property property)
        {
            return _values.ContainsKey(property);
        }

        private T Read<T>(Property property)
        {
            object value;
            return _values.TryGetValue(property, out value) ? (T)value : default(T);
        }

        private void Write(Property property, object value)
        {
            _values[property] = value;
        }

        public string Name { get { return Read<string>(Property.Name); } set { Write(Property.Name, value); } }
        public string Path { get { return Read<string>(Property.Path); } set { Write(Property.Path, value); } }
        public string Comment { get { return Read<string>(Property.Comment); } set { Write(Property.Comment, value); } }
        public byte[] FileData { get { return Read<byte[]>(Property.FileData); } set { Write(Property.FileData, value); } }
        public byte[] PreviewData { get { return Read<byte[]>(Property.PreviewData); } set { Write(Property.PreviewData, value); } }
        public bool IsDirectory { get { return Read<bool>(Property.IsDirectory); } set { Write(Property.IsDirectory, value); } }
        public bool IsDeleted { get { return Read<bool>(Property.IsDeleted); } set { Write(Property.IsDeleted, value); } }
        public bool IsPublished { get { return Read<bool>(Property.IsPublished); } set { Write(Property.IsPublished, value); } }
        public int Revision { get { return Read<int>(Property.Revision); } set { Write(Property.Revision, value); } }
        public int HeadRevision { get { return Read<int>(Property.HeadRevision); } set { Write(Property.HeadRevision, value); } }
        public string State { get { return Read<string>(Property.State); } set { Write(Property.State, value); } }
        public string UserName { get { return Read<string>(Property.UserName); } set { Write(Property.UserName, value); } }
        public string Computer { get { return Read<string>(Property.Computer); } set { Write(Property.Computer, value); } }
        public string LockUser { get { return Read<string>(Property.LockUser); } set { Write(Property.LockUser, value); } }
        public string Action { get { return Read<string>(Property.Action); } set { Write(Property.Action, value); } }
        public int ItemID { get { return Read<int>(Property.ItemID); } set { Write(Property.ItemID, value); } }
        public long Size { get { return Read<long>(Property.Size); } set { Write(Property.Size, value); } }
        public DateTime Created { get { return Read<DateTime>(Property.Created); } set { Write(Property.Created, value); } }
        public DateTime Modified { get { return Read<DateTime>(Property.Modified); } set { Write(Property.Modified, value); } }
    }
}
