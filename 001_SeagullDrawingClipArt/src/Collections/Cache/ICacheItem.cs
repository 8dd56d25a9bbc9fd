namespace Seagull.Drawing.ClipArt.Collections.Cache
{
    /// <summary>
    /// Something kept in the picture search cache: its key names its file.
    /// </summary>
    public interface ICacheItem
    {
        string GetKey();

        bool Save(string file);

        bool Restore(string file);
    }
}
