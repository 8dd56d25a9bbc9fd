using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Seagull.IO
{
	/// <summary>
	/// An archive of named parts (a zip file, such as a .btx form archive) whose entries are read as text or bytes.
	/// </summary>
	public class XArchive : IDisposable
	{
		private ZipArchive _zip;

		/// <summary>
		/// Opens the archive at the path given.
		/// </summary>
		public void Load(string path)
		{
			Dispose();
			_zip = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read);
		}

		/// <summary>
		/// Gives the text of an entry (its encoding read from its byte order mark, else UTF-8), or null if the archive has no such entry.
		/// </summary>
		public string ExtractText(string entryName)
		{
			ZipArchiveEntry entry = FindEntry(entryName);
			if (entry == null)
				return null;
			using (StreamReader reader = new StreamReader(entry.Open(), Encoding.UTF8, true))
				return reader.ReadToEnd();
		}

		/// <summary>
		/// Gives the bytes of an entry, or none if the archive has no such entry.
		/// </summary>
		public byte[] ExtractBytes(string entryName)
		{
			ZipArchiveEntry entry = FindEntry(entryName);
			if (entry == null)
				return new byte[0];
			using (Stream stream = entry.Open())
			using (MemoryStream bytes = new MemoryStream())
			{
				stream.CopyTo(bytes);
				return bytes.ToArray();
			}
		}

		private ZipArchiveEntry FindEntry(string entryName)
		{
			if (_zip == null || string.IsNullOrEmpty(entryName))
				return null;
			string name = entryName.Replace('\\', '/');
			return _zip.Entries.FirstOrDefault(e => string.Equals(e.FullName, name, StringComparison.OrdinalIgnoreCase));
		}

		public void Dispose()
		{
			if (_zip != null)
				_zip.Dispose();
			_zip = null;
		}
	}
}
