using System;

namespace Seagull.Repository.Repositories.WebDav
{
	/// <summary>
	/// A Seagull Repository that points to a location via WebDAV.
	/// </summary>
	internal class WebDav_Repository : Repository
	{
		/// <summary>
		/// Creates a new WebDAV Repository instance.
		/// </summary>
		/// <param name="path">The path to the folder to represent.</param>
		internal WebDav_Repository(string path, RepositorySettings settings) : base(path)
		{
			// Only the root folder receives the settings; the base class gets just the path.
			_rootFolder = new WebDav_Folder(path, settings);
		}

		/// <summary>
		/// Creates a new WebDAV Repository instance.
		/// </summary>
		/// <param name="path">The path to the folder to represent.</param>
		internal WebDav_Repository(Uri path, RepositorySettings settings) : base(path.OriginalString)
		{
			// OriginalString passes the path on exactly as given, not in its normalised form, as
			// in the string constructor.
			_rootFolder = new WebDav_Folder(path.OriginalString, settings);
		}
	}
}
