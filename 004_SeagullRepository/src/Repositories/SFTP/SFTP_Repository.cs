using System;

namespace Seagull.Repository.Repositories.SFTP
{
	/// <summary>
	/// A Seagull Repository that points to a location via SFTP.
	/// </summary>
	internal class SFTP_Repository : Repository
	{
		/// <summary>
		/// Creates a new SFTP Repository instance.
		/// </summary>
		/// <param name="path">The path to the folder to represent.</param>
		internal SFTP_Repository(string path, RepositorySettings settings) : base(path)
		{
			// Only the root folder receives the settings; the base class gets just the path.
			_rootFolder = new SFTP_Folder(path, settings);
		}

		/// <summary>
		/// Creates a new SFTP Repository instance.
		/// </summary>
		/// <param name="path">The path to the folder to represent.</param>
		internal SFTP_Repository(Uri path, RepositorySettings settings) : base(path.OriginalString)
		{
			// OriginalString passes the path on exactly as given, not in its normalised form.
			_rootFolder = new SFTP_Folder(path.OriginalString, settings);
		}
	}
}
