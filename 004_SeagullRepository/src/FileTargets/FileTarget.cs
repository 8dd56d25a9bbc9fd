using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Linq;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Properties;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;
using Seagull.Framework.Collections;

namespace Seagull.Repository.FileTargets
{
    /// <summary>
    /// Abstractly represents a target by characterizing the file system is it on conjuncted with the file name.
    /// </summary>
    [Serializable]
    public class FileTarget
    {
        /// <summary>
        /// Cache built lazily by File from Path and FileSystem.Settings. Changing Path or
        /// CancelToken clears it, so the next access rebuilds it.
        /// </summary>
        private RepositoryFile _repositoryFile;
        private string _path;
        private CancellationToken _cancelToken = CancellationToken.None;

        public FileTarget()
        {
            FileSystem = new LocalFileSystem();
            Path = string.Empty;
        }

        [XmlElement(ElementName = "FileSystem.WebDav", Type = typeof(WebDavFileSystem)),
        XmlElement(ElementName = "FileSystem.OneDrive", Type = typeof(OneDriveFileSystem)),
        XmlElement(ElementName = "FileSystem.SFTP", Type = typeof(SFTPFileSystem)),
        XmlElement(ElementName = "FileSystem.Variable", Type = typeof(VariableFileSystem)),
        XmlElement(ElementName = "FileSystem.Librarian", Type = typeof(LibrarianFileSystem)),
        XmlElement(ElementName = "FileSystem.System", Type = typeof(LocalFileSystem)),
        XmlElement(ElementName = "FileSystem.FTP", Type = typeof(FTPFileSystem)),
        XmlElement(ElementName = "FileSystem.AmazonS3", Type = typeof(AmazonS3FileSystem)),
        XmlElement(ElementName = "FileSystem.Dropbox", Type = typeof(DropboxFileSystem))]
        public FileSystem FileSystem { get; set; }

        /// <summary>
        /// Always true, so XmlSerializer always writes the FileSystem element under one of the
        /// names listed above.
        /// </summary>
        public bool ShouldSerializeFileSystem()
        {
            return true;
        }

        [XmlAttribute]
        public string Path
        {
            get { return _path; }
            set
            {
                // The cache is cleared only when the value really changes, so assigning the same
                // path keeps the built RepositoryFile.
                if (_path != value)
                {
                    _path = value;
                    _repositoryFile = null;
                }
            }
        }

        [XmlIgnore]
        public RepositoryFile File
        {
            get
            {
                // A failure is not cached. Each access with an incompatible path checks again and
                // throws RepositoryException.
                if (_repositoryFile == null)
                {
                    var settings = FileSystem.Settings;
                    if (!FileSystem.IsCompatiblePath(_path))
                    {
                        throw new RepositoryException(string.Format(Resources.Msg_TargetFS_Mismatch, _path));
                    }

                    _repositoryFile = RepositoryFile.FromPath(_path, FileSystem.Settings);
                }
                return _repositoryFile;
            }
        }

        [XmlIgnore]
        public CancellationToken CancelToken
        {
            get
            {
                return _cancelToken;
            }
            set
            {
                // Replacing the token discards the cached file, so the next access builds a new
                // RepositoryFile.
                if (_cancelToken != value)
                {
                    _cancelToken = value;
                    _repositoryFile = null;
                }
            }
        }


        /// <summary>
        /// Copy to a FileTarget. If the FileSystems are the same, simply copy to the path. 
        /// Otherwise, create a copy on that file system
        /// </summary>
        public void Copy(FileTarget destination, bool overwrite)
        {
            // On the same file system the copy goes through the file's own CopyTo. Otherwise the
            // whole source is read into memory and written to the destination.
            if (IsSameFileSystem(this, destination))
                File.CopyTo(destination.Path, overwrite, CancelToken);
            else
                CopyToDifferentFileSystem(File, destination.File, overwrite, CancelToken);
        }

        public void Move(FileTarget destination, bool overwrite)
        {
            if (IsSameFileSystem(this, destination))
            {
                // Move from the current path to the destination path
                File.MoveTo(destination.Path, overwrite, CancelToken);

                // Reset the file so it gets rebuilt next time it's accessed.
                _repositoryFile = null;
            }
            else
                // Move between FileSystems. Create a new, copied file in the destination
                // FileSystem with the same contents and delete from current fileSystem.
                MoveToDifferentFileSystem(File, destination.File, overwrite, CancelToken);
        }

        /// <summary>
        /// The static overloads use the token passed in and ignore both targets' CancelToken.
        /// </summary>
        public static void Copy(FileTarget source, FileTarget destination, bool overwrite, CancellationToken? cancelToken)
        {
            if (IsSameFileSystem(source, destination))
            {
                source.File.CopyTo(destination.Path, overwrite, cancelToken);
            }
            else
            {
                CopyToDifferentFileSystem(source.File, destination.File, overwrite, cancelToken);
            }
            // Refresh the destination to immediately pick all the requested file (or folder) properties.
            if (!destination.File.Exists(cancelToken))
                destination.File.Refresh(cancelToken);
        }

        public static void Move(FileTarget source, FileTarget destination, bool overwrite, CancellationToken? cancelToken)
        {
            if (IsSameFileSystem(source, destination))
            {
                source.File.MoveTo(destination.Path, overwrite, cancelToken);
            }
            else
            {
                // Move between FileSystems. Create a new, copied file in the destination
                // FileSystem with the same contents and delete from current fileSystem.
                MoveToDifferentFileSystem(source.File, destination.File, overwrite, cancelToken);
            }
        }

        public void Rename(string newName, bool overwrite = false)
        {
            // The path returned by File.Rename becomes the new Path.
            this.Path = File.Rename(newName, CancelToken, overwrite);
            this._repositoryFile = null; // reset it on rename, to avoid issues
        }



        /// <summary>
        /// Returns true if the file exists on the file system.
        /// </summary>
        public bool Exists
        {
            get
            {
                try
                {
                    return File.Exists(CancelToken);
                }
                catch (Exception ex)
                {
                    // Cancellation still reaches the caller. Any other failure, such as an
                    // incompatible path thrown by File, reads as "does not exist".
                    if (ex is OperationCanceledException)
                        throw;
                    // Assume if we get here that the file does not exist
                    return false;
                }
            }
        }

        public void Delete()
        {
            File.Delete(CancelToken);
        }

        public void Undelete()
        {
            File.Undelete(CancelToken);
        }

        public byte[] ReadBytes()
        {
            return File.ReadAllBytes(CancelToken);
        }
 
        public string ReadString(Encoding encoding, bool shareRead = true)
        {
            return File.ReadAllText(encoding, CancelToken, shareRead);
        }

        public void Write(byte[] data)
        {
            File.WriteAllBytes(data, CancelToken);
        }

        public void Write(string text, Encoding encoding)
        {
            File.WriteAllText(text, encoding, CancelToken);
        }

        /// <summary>
        /// Null targets raise ArgumentNullException and a null FileSystem raises ArgumentException.
        /// The comparison itself is left to FileSystem.IsSameFileSystem.
        /// </summary>
        public static bool IsSameFileSystem(FileTarget source, FileTarget destination)
        {
            if (source == null || destination == null)
            {
                throw new ArgumentNullException();
            }

            if (source.FileSystem == null || destination.FileSystem == null)
            {
                throw new ArgumentException();
            }

            return source.FileSystem.IsSameFileSystem(destination.FileSystem);
        }

        public static bool IsSamePath(FileTarget source, FileTarget destination)
        {
            // Targets on different file systems never count as the same path.
            if (!IsSameFileSystem(source, destination))
                return false;

            // Remove file URI prefix if exists
            string path = source.Path;
            if (path.StartsWith("file://", StringComparison.InvariantCultureIgnoreCase))
                path = path.Substring("file://".Length);

            string otherPath = destination.Path;
            if (otherPath.StartsWith("file://", StringComparison.InvariantCultureIgnoreCase))
                otherPath = otherPath.Substring("file://".Length);

            return (String.Compare(path, otherPath, true) == 0);
        }

        /// <summary>
        /// If null - return true. If Path is null/WhiteSpace - return true, else return false.
        /// </summary>
        public static bool IsPathNullOrWhiteSpace(FileTarget fileTarget)
        {
            return fileTarget == null || string.IsNullOrWhiteSpace(fileTarget.Path);
        }

        /// <summary>
        /// Resolves all the roots of the <see cref="FileSystem"/> if the type is <see cref="VariableFileSystem"/>.
        /// </summary>
        public virtual FileTarget ResolveFileSystem(DynamicConcurrentDictionary variableDictionary)
        {
            // The new target gets the same path and a substituted file system. Its CancelToken
            // starts as None, because the current token is not carried over.
            FileTarget ft = new FileTarget()
                            {
                                Path = Path,
                                FileSystem = FileSystem.Substitute(variableDictionary)
                            };
            return ft;
        }

        /// <summary>
        /// The whole source is read before the destination is checked. When the destination exists
        /// and overwrite is false, RepositoryFileAlreadyExistsException is thrown and nothing is
        /// written.
        /// </summary>
        private static void CopyToDifferentFileSystem(RepositoryFile sourceFile, RepositoryFile destinationFile, bool overwrite, CancellationToken? cancelToken)
        {
            byte[] bytes = sourceFile.ReadAllBytes(cancelToken);
            if (!destinationFile.Exists() || overwrite)
            {
                destinationFile.WriteAllBytes(bytes, cancelToken);
            }
            else
            {
                throw new RepositoryFileAlreadyExistsException(string.Format(Resources.Msg_FileSystem_FileExists, destinationFile.FullName));
            }
        }

        private static void MoveToDifferentFileSystem(RepositoryFile sourceFile, RepositoryFile destinationFile, bool overwrite, CancellationToken? cancelToken)
        {
            byte[] bytes = sourceFile.ReadAllBytes(cancelToken);
            if (!destinationFile.Exists() || overwrite)
            {
                destinationFile.WriteAllBytes(bytes, cancelToken);
                // The source is deleted only after the write returns, so a failed write leaves the
                // source in place. Neither the delete nor the Exists check above gets the token.
                sourceFile.Delete();
            }
            else
            {
                throw new RepositoryFileAlreadyExistsException(string.Format(Resources.Msg_FileSystem_FileExists, destinationFile.FullName));
            }
        }
    }
}
