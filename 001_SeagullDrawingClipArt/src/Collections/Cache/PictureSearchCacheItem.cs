/*
 * Caches one picture search by keeping a search term with its list of results, keyed by the term.
 * Save creates the target directory if needed, then serializes the term and the list to a file. If
 * serialization fails, Save deletes that file and returns false. Restore reads the two values back
 * in the same order through a binder that admits only the listed types, and returns false on any
 * failure instead of throwing.
 */
namespace Seagull.Drawing.ClipArt.Collections.Cache
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;

    public class PictureSearchCacheItem : ICacheItem
    {
        protected List<PictureCollectionItem> _items;
        protected string _searchTerm = string.Empty;
                
        public PictureSearchCacheItem(string searchTerm, List<PictureCollectionItem> results)
        {
            _searchTerm = searchTerm;
            _items = results;
        }

        /// <summary>
        /// The result list stays null here until Restore fills it from a file.
        /// </summary>
        public PictureSearchCacheItem(string searchTerm)
        {
            _searchTerm = searchTerm;
        }

        public List<PictureCollectionItem> GetCachedResults
        {
            get { return _items; }
        }

        public string SearchTerm
        {
            get { return _searchTerm; }
        }

        /// <summary>
        /// The key is the raw search term, so two items built from the same term share one key.
        /// </summary>
        public virtual string GetKey()
        {
            return _searchTerm;
        }

        public virtual bool Save(string file)
        {
            DirectoryInfo info = new DirectoryInfo(Path.GetDirectoryName(file));
            if (!info.Exists)
            {
                info.Create();
            }
                        
            IFormatter formatter = new BinaryFormatter();

            using (Stream stream = new FileStream(
                                            file,
                                            FileMode.OpenOrCreate,
                                            FileAccess.Write, FileShare.None))
            {
                if (Save(formatter, stream))
                {
                    return true;
                }
            }

            // Only reached when serialization failed. The using block has already closed the
            // stream, so the exclusive share no longer blocks this delete.
            FileInfo info2 = new FileInfo(file);
            if (info2.Exists)
            {
                info2.Delete();
            }
            return false;
        }

        protected bool Save(IFormatter formatter, Stream stream)
        {
            try
            {
                // The term is written before the list, and Restore depends on reading them back in
                // exactly this order.
                formatter.Serialize(stream, _searchTerm);
                formatter.Serialize(stream, _items);
                return true;
            }
            catch (Exception)
            {
                // some kind of error occured during serialization...
            }
            return false;
        }

        public virtual bool Restore(string file)
        {
            IFormatter formatter = new BinaryFormatter();
            FileInfo info = new FileInfo(file);
            if (info.Exists)
            {
                try
                {
                    using (Stream stream = new FileStream(
                                                    file,
                                                    FileMode.Open,
                                                    FileAccess.Read, FileShare.Read))
                    {
                        // If the inner Restore returns false, control falls through to the final
                        // return false. Opening or I/O errors are swallowed by the outer catch
                        // with the same result.
                        if (Restore(formatter, stream))
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        protected bool Restore(IFormatter formatter, Stream stream)
        {
            try
            {
                // Setting the binder on this formatter makes every type named in the stream pass
                // through BindToType before it is created.
                formatter.Binder = new CacheItemBinder();
                // The as casts yield null rather than throwing when the stored object has another
                // type, so this method can still return true with null fields.
                _searchTerm = formatter.Deserialize(stream) as string;
                _items = formatter.Deserialize(stream) as List<PictureCollectionItem>;

                return true;
            }
            catch (Exception)
            {
                // some kind of error occured during serialization...
            }
            return false;
        }

        /// <summary>
        /// Gives the types that a cache item saves (the search term, the list of items with their meta data,
        /// a derived item's flags) and refuses any other that a cache file names.
        /// </summary>
        private sealed class CacheItemBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType returns null when the combined name does not resolve, which falls
                // into the refusal below.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                // For example, a stream naming System.IO.FileInfo fails every test here. The
                // resulting SerializationException is caught in Restore, which then returns false.
                if (type == null || !(type.IsPrimitive || type == typeof(string) || typeof(PictureCollectionItem).IsAssignableFrom(type)
                    || type == typeof(List<PictureCollectionItem>) || type == typeof(Dictionary<string, object>)
                    || type == typeof(KeyValuePair<string, object>) || type == EqualityComparer<string>.Default.GetType()))
                {
                    throw new SerializationException(typeName);
                }
                return type;
            }
        }
    }
}
