namespace Seagull.Scales.IO
{
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>Reads a settings file written with the XmlSerializer.</summary>
    internal static class XmlSettingsFile
    {
        /// <summary>Reads the file, or <paramref name="defaultFileName" /> inside it when <paramref name="fileName" /> is a folder.</summary>
        /// <returns>The settings read, or new empty settings when there is no such file.</returns>
        public static T Read<T>(string fileName, string defaultFileName) where T : new()
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return new T();
            }
            string path = Directory.Exists(fileName) ? Path.Combine(fileName, defaultFileName) : fileName;
            if (!File.Exists(path))
            {
                return new T();
            }
            using (FileStream stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
