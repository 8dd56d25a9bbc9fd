// Stand-in for SecureBlackbox's SBSimpleSftp.TElSimpleSFTPClient: the SFTP client that 004's SFTP repository calls,
// handing each call on to SSH.NET's SftpClient.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using SBSftpCommon;
using SBSSHKeyStorage;

namespace SBSimpleSftp
{
    public class EElSimpleSFTPClientError : Exception
    {
        public EElSimpleSFTPClientError(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class TElSimpleSFTPClient : IDisposable
    {
        private const int AuthPublicKey = 2, AuthPassword = 4, AuthKeyboard = 16;
        private const int ModeRead = 1, ModeWrite = 2, ModeAppend = 4, ModeCreate = 8, ModeTruncate = 16, ModeExcl = 32, ModeOpenOrCreate = 128;

        private SftpClient _client;
        private readonly Dictionary<string, SftpFileStream> _handles = new Dictionary<string, SftpFileStream>();
        private int _nextHandle;

        public string Address { get; set; }
        public int Port { get; set; } = 22;
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>Allowed authentications: 2 public key, 4 password, 16 keyboard-interactive.</summary>
        public int AuthenticationTypes { get; set; } = AuthPassword | AuthKeyboard;
        public TElSSHCustomKeyStorage KeyStorage { get; set; }
        /// <summary>
        /// ThreadSafe is only stored in this stub and changes no behavior.
        /// </summary>
        public bool ThreadSafe { get; set; }
        public event SBSSHCommon.TSSHKeyValidateEvent OnKeyValidate;

        public bool Active
        {
            get { return _client != null && _client.IsConnected; }
        }

        public void Open()
        {
            var methods = new List<AuthenticationMethod>();
            if ((AuthenticationTypes & AuthPublicKey) != 0 && KeyStorage != null)
            {
                var keys = KeyStorage.Keys.ConvertAll(k => k.PrivateKey).FindAll(k => k != null);
                if (keys.Count > 0) methods.Add(new PrivateKeyAuthenticationMethod(Username ?? Environment.UserName, keys.ToArray()));
            }
            if ((AuthenticationTypes & AuthPassword) != 0 && Username != null)
                methods.Add(new PasswordAuthenticationMethod(Username, Password ?? string.Empty));
            if ((AuthenticationTypes & AuthKeyboard) != 0 && Username != null)
            {
                var keyboard = new KeyboardInteractiveAuthenticationMethod(Username);
                keyboard.AuthenticationPrompt += (sender, e) => { foreach (var prompt in e.Prompts) prompt.Response = Password; };
                methods.Add(keyboard);
            }
            _client = new SftpClient(new ConnectionInfo(Address, Port, Username ?? Environment.UserName, methods.ToArray()));
            _client.HostKeyReceived += (sender, e) =>
            {
                bool validate = true;
                OnKeyValidate?.Invoke(this, new TElSSHKey(), ref validate);
                e.CanTrust = validate;
            };
            try
            {
                _client.Connect();
            }
            catch (Exception e)
            {
                throw new EElSimpleSFTPClientError(e.Message, e);
            }
        }

        /// <summary>
        /// silent is ignored: open handles are dropped and the session disconnected either way.
        /// </summary>
        public void Close(bool silent)
        {
            foreach (var stream in _handles.Values) stream.Dispose();
            _handles.Clear();
            if (_client != null && _client.IsConnected) _client.Disconnect();
        }

        public void Dispose()
        {
            Close(true);
            if (_client != null) _client.Dispose();
            _client = null;
        }

        /// <summary>Fills the attributes of a remote file or folder.</summary>
        public void RequestAttributes(string path, bool followSymLinks, TElSftpFileAttributes attributes)
        {
            // followSymLinks is ignored, where SecureBlackbox chooses between following a link and
            // reading the link itself.
            Run(() => Fill(_client.GetAttributes(path), attributes));
        }

        public void SetAttributes(string path, TElSftpFileAttributes attributes)
        {
            Run(() =>
            {
                SftpFileAttributes remote = _client.GetAttributes(path);
                // Only the access and write times (flags 64 and 128) are sent back; other included
                // attributes are not applied here as SecureBlackbox would apply them.
                if (attributes.IsAttributeIncluded(64)) remote.LastAccessTime = attributes.ATime;
                if (attributes.IsAttributeIncluded(128)) remote.LastWriteTime = attributes.MTime;
                _client.SetAttributes(path, remote);
            });
        }

        /// <summary>Lists a folder into the list (TElSftpFileInfo), by wildcard mask, files and/or folders.</summary>
        public void ListDirectory(string path, ArrayList list, string mask, bool caseSensitive, bool includeFiles, bool includeDirectories)
        {
            var pattern = new Regex("^" + Regex.Escape(mask ?? "*").Replace(@"\*", ".*").Replace(@"\?", ".") + "$", caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
            Run(() =>
            {
                foreach (var entry in _client.ListDirectory(path))
                {
                    if ((entry.IsDirectory ? !includeDirectories : !includeFiles) || !pattern.IsMatch(entry.Name)) continue;
                    // Only Name is set on each entry; SecureBlackbox also fills the entry's
                    // attributes and long name.
                    list.Add(new TElSftpFileInfo { Name = entry.Name });
                }
            });
        }

        public void MakeDirectory(string path, TElSftpFileAttributes attributes)
        {
            // attributes are ignored; the folder gets the server's default permissions.
            Run(() => _client.CreateDirectory(path));
        }

        public void RemoveDirectory(string path, bool recursive)
        {
            Run(() => RemoveDirectoryTree(path, recursive));
        }

        private void RemoveDirectoryTree(string path, bool recursive)
        {
            if (recursive)
                foreach (var entry in _client.ListDirectory(path))
                {
                    if (entry.Name == "." || entry.Name == "..") continue;
                    if (entry.IsDirectory) RemoveDirectoryTree(entry.FullName, true);
                    else _client.DeleteFile(entry.FullName);
                }
            _client.DeleteDirectory(path);
        }

        public void RemoveFile(string path)
        {
            Run(() => _client.DeleteFile(path));
        }

        public void RenameFile(string oldPath, string newPath)
        {
            Run(() => _client.RenameFile(oldPath, newPath));
        }

        /// <summary>Opens a remote file by SFTP open modes (1 read, 2 write, 4 append, 8 create, 16 truncate, 32 exclusive, 128 open or create).</summary>
        public Stream OpenStream(string path, int modes)
        {
            SftpFileStream stream = null;
            Run(() => stream = _client.Open(path, ToFileMode(modes), ToFileAccess(modes)));
            return stream;
        }

        public byte[] OpenFile(string path, int modes, TElSftpFileAttributes attributes)
        {
            return OpenFile(path, modes, 0, attributes);
        }

        /// <summary>Opens a remote file and gives its handle.</summary>
        public byte[] OpenFile(string path, int modes, int access, TElSftpFileAttributes attributes)
        {
            SftpFileStream stream = (SftpFileStream)OpenStream(path, modes);
            lock (_handles)
            {
                // The handle is a local 4-byte counter keyed in _handles, not the server's SFTP
                // handle that SecureBlackbox returns, and access and attributes are ignored.
                byte[] handle = BitConverter.GetBytes(++_nextHandle);
                _handles[Convert.ToBase64String(handle)] = stream;
                return handle;
            }
        }

        public void CloseHandle(byte[] handle)
        {
            lock (_handles)
            {
                string key = Convert.ToBase64String(handle);
                SftpFileStream stream;
                if (_handles.TryGetValue(key, out stream)) stream.Dispose();
                _handles.Remove(key);
            }
        }

        /// <summary>Reads count bytes at offset of an open file into buffer; gives the number read.</summary>
        public int Read(byte[] handle, long offset, ref byte[] buffer, int count)
        {
            SftpFileStream stream = _handles[Convert.ToBase64String(handle)];
            int total = 0;
            byte[] target = buffer;
            Run(() =>
            {
                stream.Seek(offset, SeekOrigin.Begin);
                int read;
                while (total < count && (read = stream.Read(target, total, count - total)) > 0) total += read;
            });
            return total;
        }

        private static FileMode ToFileMode(int modes)
        {
            bool create = (modes & (ModeCreate | ModeOpenOrCreate)) != 0;
            if ((modes & ModeExcl) != 0 && (modes & ModeOpenOrCreate) == 0) return FileMode.CreateNew;
            if (create && (modes & ModeTruncate) != 0) return FileMode.Create;
            if (create) return (modes & ModeAppend) != 0 ? FileMode.Append : FileMode.OpenOrCreate;
            if ((modes & ModeTruncate) != 0) return FileMode.Truncate;
            return (modes & ModeAppend) != 0 ? FileMode.Append : FileMode.Open;
        }

        private static FileAccess ToFileAccess(int modes)
        {
            bool write = (modes & (ModeWrite | ModeAppend)) != 0;
            return write ? ((modes & ModeRead) != 0 ? FileAccess.ReadWrite : FileAccess.Write) : FileAccess.Read;
        }

        private static void Fill(SftpFileAttributes remote, TElSftpFileAttributes attributes)
        {
            // Only size, times, file type and owner read and write are copied; other permission
            // bits and ownership are left as they were.
            attributes.Size = remote.Size;
            attributes.ATime = remote.LastAccessTime;
            attributes.MTime = remote.LastWriteTime;
            attributes.UserRead = remote.OwnerCanRead;
            attributes.UserWrite = remote.OwnerCanWrite;
            attributes.FileType = remote.IsRegularFile ? TSBSftpFileType.ftFile : remote.IsDirectory ? TSBSftpFileType.ftDirectory
                : remote.IsSymbolicLink ? TSBSftpFileType.ftSymblink : TSBSftpFileType.ftSpecial;
            attributes.IncludedAttributes = 1 | 32 | 64 | 128;
        }

        /// <summary>Runs an SSH.NET call, turning its errors into the SFTP status errors SecureBlackbox gives.</summary>
        private void Run(Action action)
        {
            if (!Active) throw new EElSimpleSFTPClientError("The SFTP client is not connected.", null);
            try
            {
                action();
            }
            catch (SftpPathNotFoundException e)
            {
                throw new EElSFTPError(2, e.Message, e);
            }
            catch (SftpPermissionDeniedException e)
            {
                throw new EElSFTPError(3, e.Message, e);
            }
            catch (SshException e)
            {
                // Every other SSH.NET error becomes status 4, general failure, instead of the
                // server's own status code.
                throw new EElSFTPError(4, e.Message, e);
            }
        }
    }
}
