namespace Seagull.Repository.Repositories.Ftp
{
	using System;
	using System.Drawing;
	using System.IO;
	using System.Net;
	using System.Text;
	using System.Threading;

	using Seagull.Drawing.Imaging;
	using Seagull.Framework.Utility;

	using Seagull.Repository.Exceptions;
	using Seagull.Repository.Interfaces;
	using Seagull.Repository.Properties;

	/// <summary>
	/// Repository file reached over FTP. Every operation sends one or more FtpWebRequests, and
	/// existence is decided by listing the parent folder.
	/// </summary>
	internal class Ftp_File : RepositoryFile
	{
		internal Ftp_File(string name, RepositorySettings settings)
			: base(name, settings)
		{
			// Name keeps only the last path segment. FullName is set by the base constructor from
			// the full name passed in.
			Name = System.IO.Path.GetFileName(name);
			// A URI is built from FullName first so connection settings can be read from it or
			// merged with it before the path is normalized.
			_uri = new Uri(FullName);

			// If the settings param is valid.
			if (settings == null)
			{
				// With no settings given, everything comes from the URI, including any user info
				// it carries.
				Settings = RepositorySettings.FromUri(_uri);
			}
			else
			{
				// The caller's settings instance itself is kept, so it is shared with whoever
				// passed it in.
				settings.MergeUriSettings(_uri);
				Settings = settings;
			}

			// Make sure that the proper slashes are in the path.
			_uri = new Uri(FtpUtilities.NormalizePath(name, Settings.Connection));

			// Make sure that the proper slashes are in the path.
			FullName = _uri.ToString();
		}

		private Image _preview;
		private Color _lastPreviewColor = RepositoryItem._defaultBackgroundColor;

		/// <summary>
		/// Gets the file thumbnail as an Image.
		/// </summary>
		/// <param name="thumbnailSize">Image size to return.</param>
		/// <returns></returns>
		public override Image GetPreview(Size thumbnailSize, Color backgroundColor)
		{
			// The cached preview is rebuilt when none exists, when the requested size differs from
			// the cached bitmap, or when the background color changed.
			if (_preview == null || thumbnailSize != _preview.Size || backgroundColor != _lastPreviewColor)
			{
				var fileIcon = FileUtility.GetFileIcon(Name, true, false);
				if (fileIcon == null)
				{
					// Without an icon there is no preview, and the previously cached one is left
					// as it was.
					return null;
				}

				// An icon that already has the requested size is converted without resizing, so no
				// background fill is painted.
				if (thumbnailSize.Equals(fileIcon.Size))
				{
					_preview = fileIcon.ToBitmap();
				}
				else
				{
					// Use a SolidBrush of the preview control backcolor instead of Color.White.
					_preview = fileIcon.ToBitmap().ResizeImage(thumbnailSize, true, new SolidBrush(backgroundColor), false);
				}

				// Remembered so that a later call with the same size and color returns _preview
				// unchanged.
				_lastPreviewColor = backgroundColor;
			}
			return _preview;
		} // GetPreview

		/// <summary>
		/// Gets the file comment.
		/// </summary>
		public override string Comment
		{
			get { return String.Empty; }
		}

		private Ftp_FileInfo _fileInfo;

		/// <summary>
		/// Gets the file meta data.
		/// </summary>
		public override RepositoryFileInfo FileInfo
		{
			get
			{
				// The first access triggers Refresh, which lists the parent folder over the
				// network. It throws RepositoryFileNotFoundException if the file is not listed.
				if (_fileInfo == null)
				{
					Refresh(null);
				}

				return _fileInfo;
			}

			internal set
			{
				// Null and other RepositoryFileInfo types are ignored, and the previous info
				// stays.
				if (value != null && value is Ftp_FileInfo)
				{
					_fileInfo = value as Ftp_FileInfo;
				}
			}
		}

		/// <summary>
		/// Determines whether the file/folder attribute is hidden.
		/// </summary>
		public override bool Hidden
		{
			// FTP listings carry no hidden attribute here, so a file always reports not hidden,
			// and the attribute cannot be set.
			get { return false; }
			internal set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Gets the permission of the file.
		/// </summary>
		/// <returns><see cref="System.IO.Repository.RepositoryItemPermissions"/> to indicate user's permissions.</returns>
		public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
		{
			//https://msdn.microsoft.com/en-us/library/26sxas5t(v=vs.110).aspx
			//http://www.enterprisenetworkingplanet.com/netsysm/article.php/2212321/FTP-Commands-and-RFCs.htm
			RepositoryItemPermissions furthestItemPermissions = RepositoryItemPermissions.None;
			// Existence is checked first (one directory listing), so a missing file throws rather
			// than reporting no permissions.
			if (!Exists(cancelToken))
			{
				throw new FileNotFoundException(String.Format("{0} does not exist", FullName));
			}

			// Read is granted only if RETR opens a data connection. Any exception from SIZE or
			// RETR leaves Read unset and moves on to the write probe.
			try // READ
			{
				// Verifies that the local application protocol has permission to view content.
				const string reqSize = "SIZE";
				FtpWebRequest downloadFileSizeRequest = FtpUtilities.CreateFTPWebRequest(FullName, reqSize, Settings);
				FtpWebResponse resp = FtpUtilities.SendFTPRequest(downloadFileSizeRequest, cancelToken);
				// Each response is closed before the next request is created.
				resp.Close();

				// Verifies that the local application protocol has permission to Download.
				const string reqRetr = "RETR";
				FtpWebRequest downloadRequest = FtpUtilities.CreateFTPWebRequest(FullName, reqRetr, Settings);
				resp = FtpUtilities.SendFTPRequest(downloadRequest, cancelToken);
				if (resp.StatusCode == FtpStatusCode.OpeningData)
				{
					furthestItemPermissions |= RepositoryItemPermissions.Read;
				}
				resp.Close();
			} // read
			catch { }

			// Write probe: APPE with an empty body appends zero bytes, so the file content stays
			// the same. Write is set only if opening the stream and reading the final response
			// both succeed.
			try // write
			{
				// Verifies that the local application protocol has permission to append
				const string reqSTOU = "APPE";
				FtpWebRequest ftpRequest = FtpUtilities.CreateFTPWebRequest(this.FullName, reqSTOU, Settings);

				// The request stream is opened and closed at once, so no data is sent.
				using (FtpUtilities.GetRequestStream(ftpRequest, cancelToken))
				{
				}

				// This is the safest way to verify if FTP STOU command exist
				FtpWebResponse ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();

				ftpResponse.Close();

				furthestItemPermissions |= RepositoryItemPermissions.Write;
			} // write
			catch { }

			// Return the permissions.
			return furthestItemPermissions;
		}

		/// <summary>
		/// Gets the Target name of the file.
		/// </summary>
		public override string TargetName
		{
			get { return FullName; }
		}

		private Uri _uri;

		/// <summary>
		/// Reloads FileInfo from a listing of the parent folder. On failure the old FileInfo stays,
		/// but the preview is dropped.
		/// </summary>
		public override void Refresh(CancellationToken? cancelToken)
		{
			Reset = true;
			_preview = null;

			// Recomputed because FullName may have changed through ChangeName.
			_uri = new Uri(FullName);
			try
			{
				var dir = Seagull.Repository.Path.GetDirectory(TargetName);
				var file = Seagull.Repository.Path.GetFileName(TargetName);
				Ftp_Folder folder = new Ftp_Folder(dir, Settings);
				const bool ComparisonIgnoreCasing = true;
				// The comparison ignores case, so the first entry that differs from the name only
				// in case is taken.
				foreach (Ftp_FileInfo info in folder.GetFilesInfo(cancelToken))
				{
					if (String.Compare(info.Name, file, ComparisonIgnoreCasing) == 0)
					{
						FileInfo = info;
						return;
					}
				}
			}
			catch (WebException exWeb)
			{
				// Only a failed connection escapes as WebException. Every other web error ends in
				// RepositoryFileNotFoundException, which Exists turns into false.
				if (exWeb.Status == WebExceptionStatus.ConnectFailure)
				{
					throw;
				}
			}
			catch (Exception exOther)
			{
				// This handler will do extra clean up
				if (exOther is OperationCanceledException)
				{
					// Cancellation is rethrown so callers do not mistake it for a missing file.
					throw;
				}
			}
			throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, FullName);
		}

		/// <summary>
		/// Determines whether the file exists.
		/// </summary>
		/// <returns>true if the file exists; otherwise, false.</returns>
		public override bool Exists(System.Nullable<CancellationToken> cancelToken)
		{
			try
			{
				// Each existence check costs a full parent listing and replaces FileInfo as a side
				// effect.
				Refresh(cancelToken);
				return true;
			}
			catch (WebException exWeb)
			{
				// This handle will do extra clean up
				if (exWeb.Status == WebExceptionStatus.ConnectFailure)
				{
					throw;
				}

				// Any web error other than a failed connection counts as "does not exist".
				// Cancellation still propagates.
				return false;
			}
			catch (RepositoryFileNotFoundException)
			{
				return false;
			}
		}

		public override void CleanUp()
		{
			if (_preview != null)
			{
				_preview.Dispose();
				_preview = null;
			}
		}

		public override byte[] ReadAllBytes(System.Nullable<CancellationToken> cancelToken)
		{
			if (!Exists(cancelToken))
			{
				throw new FileNotFoundException(String.Format("{0} does not exist", FullName));
			}

			const string reqSize = "SIZE";
			FtpWebRequest downloadFileSizeRequest = FtpUtilities.CreateFTPWebRequest(FullName, reqSize, Settings);
			FtpWebResponse resp = FtpUtilities.SendFTPRequest(downloadFileSizeRequest, cancelToken);
			// ContentLength is the size reported by the SIZE reply. It is narrowed to int because
			// BinaryReader.ReadBytes takes an int count.
			int iContLen = (int)resp.ContentLength;
			resp.Close();

			// A size of zero, or -1 when the server reports none, skips RETR and returns an empty
			// array.
			if (iContLen > 0)
			{
				const string cmd = "RETR";
				FtpWebRequest downloadRequest = FtpUtilities.CreateFTPWebRequest(FullName, cmd, Settings);
				resp = FtpUtilities.SendFTPRequest(downloadRequest, cancelToken);

				try
				{
					using (BinaryReader BR = new BinaryReader(resp.GetResponseStream()))
					{
						// ReadBytes stops at the end of the stream, so a file that shrank after
						// SIZE gives a shorter array. Bytes beyond the reported size are not read.
						return BR.ReadBytes(iContLen);
					}
				}
				finally
				{
					// The response is closed on every path, including a failure while reading.
					resp.Close();
				}
			}
			return new byte[0];
		} // ReadAllBytes


		public override string ReadAllText(Encoding encoding, System.Nullable<CancellationToken> cancelToken, bool shareRead)
		{
			if (!Exists(cancelToken))
			{
				throw new FileNotFoundException(String.Format("{0} does not exist", FullName));
			}

			const string cmd = "RETR";
			FtpWebRequest downloadRequest = FtpUtilities.CreateFTPWebRequest(FullName, cmd, Settings);
			var resp = FtpUtilities.SendFTPRequest(downloadRequest, cancelToken);

			// This StreamReader constructor also detects a byte order mark, which then takes
			// precedence over the given encoding. Disposing the reader closes the response stream.
			using (StreamReader streamReader = new StreamReader(resp.GetResponseStream(), encoding))
			{
				return streamReader != null ? streamReader.ReadToEnd() : String.Empty;
			}
		}

		public override string Rename(string newFileName, System.Nullable<CancellationToken> cancelToken, bool overwrite)
		{
			// Verify that the file exists.
			if (!Exists(cancelToken))
			{
				throw new FileNotFoundException(String.Format("{0} does not exist", FullName));
			}

			// Determine whether to overwrite the file if the file exists.
			if (overwrite)
			{
				// Delegate the call to the MoveTo function.
				// It will delete the file is needed.
				MoveTo(newFileName, /*overwrite*/true, cancelToken);

				// Return the full name of the file
				return FullName;
			}

			// The RENAME command will only works on the same folder.
			// Determine the target path.
			Uri targetUri = new Uri(_uri, newFileName.Replace('\\', '/'));

			// A target on another host, or with other credentials, is rejected before any request
			// is sent.
			ThrowIfDifferentAuthority(targetUri);

			// Determine that the rename is allowed.
			// Allowed only if the source and the target folders matches.
			string currentFolderName = Seagull.Repository.Path.GetDirectory(System.Uri.UnescapeDataString(_uri.AbsolutePath));
			string targetFolderName = Seagull.Repository.Path.GetDirectory(System.Uri.UnescapeDataString(targetUri.AbsolutePath));
			const bool ComparisonIgnoreCasing = true;
			// Folders are compared after unescaping and ignoring case, so "%20" and a space count
			// as the same character.
			if (String.Compare(currentFolderName, targetFolderName, ComparisonIgnoreCasing) != 0)
			{
				throw new RepositoryException(Resources.Msg_FileSystem_CannotRenameDifferentFolders, FullName, newFileName);
			}

			// Reduced to the bare unescaped file name, which SendMoveFileRequest passes as
			// RenameTo.
			newFileName = Seagull.Repository.Path.GetFileName(System.Uri.UnescapeDataString(targetUri.AbsolutePath));

			// Perform the rename.
			string currentFileName = Seagull.Repository.Path.GetFileName(FullName);
			const bool ComparisonIgnoreCasing1 = true;
			// Names that differ only in case send no request, so a case-only rename never reaches
			// the server.
			if (String.Compare(currentFileName, newFileName, ComparisonIgnoreCasing1) != 0)
			{
				// Rename the item.
				SendMoveFileRequest(FullName, newFileName, cancelToken);

				// Check whether the operation was canceled.
				cancelToken?.ThrowIfCancellationRequested();

				// Name and FullName switch to the target only after the server has accepted the
				// rename. Refresh then reloads the info from the new location.
				ChangeName(targetUri.ToString());
				Refresh(cancelToken);
			}

			// Return the full name of the file
			return FullName;
		}

		public override RepositoryFile CopyTo(string destination, bool overwrite, System.Nullable<CancellationToken> cancelToken)
		{
			// Verify that the file is exist.
			if (!Exists(cancelToken))
			{
				throw new FileNotFoundException(String.Format("{0} does not exist", FullName));
			}

			// File lock. 
			// Destination file lock for exclusive access is not allowed.
			// Determine the target path.
			Uri targetUri = new Uri(_uri, destination.Replace('\\', '/'));

			// Copies stay on one server and account. The target URI resolves against this file,
			// with backslashes turned into slashes.
			ThrowIfDifferentAuthority(targetUri);

			var targetFile = new Ftp_File(targetUri.ToString(), Settings);

			// Checked even with overwrite set. With overwrite, STOR simply replaces the existing
			// target.
			var targetFileExists = targetFile.Exists(cancelToken);
			if (overwrite == false)
			{
				// When overwrite is disabled, and the target file exists
				if (targetFileExists)
				{
					throw new RepositoryException(Resources.Msg_FileSystem_FileExists, targetUri.ToString());
				}
			}

			// Get the size of the source file.
			const string reqSize = "SIZE";
			FtpWebRequest downloadSizeRequest = FtpUtilities.CreateFTPWebRequest(FullName, reqSize, Settings);
			FtpWebResponse downloadSizeResponse = FtpUtilities.SendFTPRequest(downloadSizeRequest, cancelToken);

			// The SIZE length controls how many bytes the copy loop moves.
			long size = downloadSizeResponse.ContentLength;
			downloadSizeResponse.Close();

			// Read the source file.
			const string reqRetr = "RETR";
			FtpWebRequest downloadRequest = FtpUtilities.CreateFTPWebRequest(FullName, reqRetr, Settings);
			FtpWebResponse downloadResponse = FtpUtilities.SendFTPRequest(downloadRequest, cancelToken);

			using (BinaryReader downloadBinaryReader = new BinaryReader(downloadResponse.GetResponseStream()))
			{
				// Write to the target file.
				const string reqStor = "STOR";
				FtpWebRequest uploadRequest = FtpUtilities.CreateFTPWebRequest(targetUri.ToString(), reqStor, Settings);
				using (BinaryWriter uploadBinaryWriter = new BinaryWriter(FtpUtilities.GetRequestStream(uploadRequest, cancelToken)))
				{
					// Runs at least once, so a zero-length source still opens and closes the STOR
					// stream. Example: size 5000 is copied as 2048, 2048 and 904 bytes.
					do
					{
						byte[] downloadBuffer = downloadBinaryReader.ReadBytes(2048);
						uploadBinaryWriter.Write(downloadBuffer);
						size -= downloadBuffer.Length;
					} while (size > 0);
				}
			}

			// targetFile holds the info loaded by the Exists call above, not the result of this
			// upload.
			return targetFile;
		}

		public override void MoveTo(string destination, bool overwrite, System.Nullable<CancellationToken> cancelToken)
		{
			// Verify that the file exists.
			if (!Exists(cancelToken))
			{
				throw new FileNotFoundException(String.Format("{0} does not exist", FullName));
			}

			// File lock. 
			// Destination file lock for exclusive access is not allowed.
			// Determine the target path.
			Uri targetUri = new Uri(_uri, destination.Replace('\\', '/'));

			ThrowIfDifferentAuthority(targetUri);

			// At most two attempts. If the server refuses the name and overwrite is set, the
			// target is deleted and the rename retried once. Clearing overwrite makes a second
			// refusal propagate.
			for (int iRetry = 0; iRetry < 2; ++iRetry)
			{
				// Try to move the file.
				try
				{
					SendMoveFileRequest(FullName, Uri.UnescapeDataString(_uri.MakeRelativeUri(targetUri).ToString()), cancelToken);

					// Check whether the operation was canceled.
					cancelToken?.ThrowIfCancellationRequested();

					ChangeName(targetUri.ToString());
					Refresh(cancelToken);
				}
				catch (WebException webExcep)
				{
					var response = webExcep.Response as FtpWebResponse;
					if (response.StatusCode == FtpStatusCode.ActionNotTakenFilenameNotAllowed && overwrite)
					{
						// Deletes the target path through the private overload, not this file.
						Delete(targetUri.ToString(), cancelToken);

						overwrite = false;

						continue;
					}
					else
					{
						// This handler will do extra clean up
						throw;
					}
				} // catch when the move attempt fails.

				// Break the move retry operation.
				break;
			} // for retry
		} // MoveTo

		public override void Delete(CancellationToken? cancelToken)
		{
			// A file that does not exist is not an error, and nothing is sent.
			if (Exists(cancelToken))
			{
				Delete(FullName, cancelToken);
			}
		}

		public override bool Lock()
		{
			throw new NotSupportedException("Ftp_File doesn't support Lock()");
		}

		public override void Unlock()
		{
			throw new NotSupportedException("Ftp_File doesn't support Unlock()");
		}

		private void SendMoveFileRequest(string sourceFile, string targetFile, System.Nullable<CancellationToken> cancelToken)
		{
			// RenameTo is passed exactly as given, so it may be a bare name or a relative path.
			var renameRequest = FtpUtilities.CreateFTPWebRequest(sourceFile, WebRequestMethods.Ftp.Rename, Settings);
			// Set the new name of the item.
			renameRequest.RenameTo = targetFile;

			// Rename the item.
			FtpUtilities.GetResponse(renameRequest, cancelToken);
		}

		public DateTime GetFileTimestamp(string path, System.Nullable<CancellationToken> cancelToken)
		{
			const string reqMdtm = "MDTM";
			FtpWebRequest cmdUpload =
					FtpUtilities.CreateFTPWebRequest(path, reqMdtm, Settings);

			using (FtpWebResponse response = FtpUtilities.SendFTPRequest(cmdUpload, cancelToken))
			{
				// LastModified comes from the MDTM reply for path, which can be any path, not just
				// this file.
				return response.LastModified;
			}
		}

		private void ThrowIfDifferentAuthority(System.Uri targetUri)
		{
			// The host must match, and any user info in the target must match this file's
			// settings.
			if (!FtpUtilities.IsSameAuthority(_uri, targetUri) || !IsSameUserInfo(targetUri))
			{
				throw new RepositoryException(Resources.Msg_FTP_DifferentAuthority, targetUri.OriginalString, FullName);
			}
		}

		private bool IsSameUserInfo(System.Uri targetUri)
		{
			var blankUserName = (Settings == null || Settings.Authorization == null ||
					string.IsNullOrWhiteSpace(Settings.Authorization.UserName));
			// With no configured user name, any user info in the target is accepted.
			if (blankUserName)
			{
				return true;
			}

			var passwordIsIncoded = (Settings.Authorization.Password.SecureValue.Length > 0 &&
					!string.IsNullOrEmpty(Settings.Authorization.UserName));
			// Expected user info is "user:password" when a password is set, otherwise the user
			// name alone. For example, user "u" with password "p" must match "u:p".
			var uriUserInfo = passwordIsIncoded
					? string.Format("{0}:{1}", Settings.Authorization.UserName, Settings.Authorization.Password.Value)
					: Settings.Authorization.UserName;

			// A target without user info is accepted and uses this file's credentials.
			bool returnValue = string.IsNullOrEmpty(targetUri.UserInfo) |
					blankUserName ||
					(targetUri.UserInfo == uriUserInfo);

			return returnValue;
		}

		private void Delete(string fileName, System.Nullable<CancellationToken> cancelToken)
		{
			const string RequestMethodDeleteFile = "DELE";
			try
			{
				// Delete the file.
				FtpWebRequest deleteFileRequest = FtpUtilities.CreateFTPWebRequest(fileName, RequestMethodDeleteFile, Settings);

				// Send the delete request.
				FtpUtilities.SendFTPRequest(deleteFileRequest, cancelToken).Close();
			}
			catch (WebException webExcep)
			{
				// Check if file removes are not allowed, this in fact works around a problem in the ftp server, a possible bug in current version of crushftp server
				if (webExcep.Response != null &&
						webExcep.Response is FtpWebResponse)
				{
					var response = webExcep.Response as FtpWebResponse;
					// Only a 550 reply whose text also contains "550" becomes a
					// RepositoryException. Other DELE failures end without an error reaching the
					// caller.
					if (response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable && response.StatusDescription.Contains("550"))
					{
						// Server does not like deleting files by ftp.
						throw new RepositoryException("Server does not allow deletion of files.");
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Normalized the same way as in the constructor. _uri is not updated here, so callers run
		/// Refresh afterwards to recompute it.
		/// </summary>
		private void ChangeName(string newNameUri)
		{
			// Convert the target uri to a ftp string.
			FullName = (new Uri(FtpUtilities.NormalizePath(newNameUri, Settings.Connection))).ToString();
			Name = Seagull.Repository.Path.GetFileName(FullName);
		}

		public override void WriteAllBytes(byte[] data, System.Nullable<CancellationToken> cancelToken)
		{
			// OpenOrCreate maps to STOR, which replaces the whole remote file. FileInfo is not
			// refreshed afterwards.
			WriteDataToFile(data, FileMode.OpenOrCreate, cancelToken);
		}

		public override void WriteAllText(String data, Encoding encoding, System.Nullable<CancellationToken> cancelToken)
		{
			WriteTextToFile(data, encoding, FileMode.OpenOrCreate, cancelToken);
		}

		public override void AppendBytes(byte[] data, System.Nullable<CancellationToken> cancelToken)
		{
			WriteDataToFile(data, FileMode.Append, cancelToken);

			// Refreshed so the cached length and time reflect the appended data.
			Refresh(cancelToken);
		}

		public override void AppendText(String data, Encoding encoding, System.Nullable<CancellationToken> cancelToken)
		{
			WriteTextToFile(data, encoding, FileMode.Append, cancelToken);

			Refresh(cancelToken);
		}

		private void WriteTextToFile(string data, Encoding encoding, FileMode writeMode, System.Nullable<CancellationToken> cancelToken)
		{
			FtpWebRequest writeRequest = null;

			// Only OpenOrCreate and Append are mapped, so callers pass only these two modes.
			if (writeMode == FileMode.OpenOrCreate)
				writeRequest = FtpUtilities.CreateFTPWebRequest(FullName, WebRequestMethods.Ftp.UploadFile, Settings);

			if (writeMode == FileMode.Append)
				writeRequest = FtpUtilities.CreateFTPWebRequest(FullName, WebRequestMethods.Ftp.AppendFile, Settings);

			using (Stream writerStream = FtpUtilities.GetRequestStream(writeRequest, cancelToken))
			{
				// An encoding with a preamble writes its byte order mark at the start of every
				// call, appends included. Disposing flushes the text and closes the request
				// stream.
				using (StreamWriter writerFile = new StreamWriter(writerStream, encoding))
				{
					writerFile.Write(data);
				}
			}

			// Complete the upload.
			FtpWebResponse writeResponse = (FtpWebResponse)writeRequest.GetResponse();
			// The response is read only after the request stream is closed, which completes the
			// upload on the server.
			writeResponse.Close();
		}

		private void WriteDataToFile(byte[] data, FileMode writeMode, System.Nullable<CancellationToken> cancelToken)
		{
			FtpWebRequest writeRequest = null;

			if (writeMode == FileMode.OpenOrCreate)
				writeRequest = FtpUtilities.CreateFTPWebRequest(FullName, WebRequestMethods.Ftp.UploadFile, Settings);

			if (writeMode == FileMode.Append)
				writeRequest = FtpUtilities.CreateFTPWebRequest(FullName, WebRequestMethods.Ftp.AppendFile, Settings);

			using (Stream writerStream = FtpUtilities.GetRequestStream(writeRequest, cancelToken))
				writerStream.Write(data, 0, data.Length);

			// Complete the upload.
			FtpWebResponse writeResponse = (FtpWebResponse)writeRequest.GetResponse();
			writeResponse.Close();
		}
	} // Ftp_File
} // Seagull.Repository.Repositories.Ftp namespace
