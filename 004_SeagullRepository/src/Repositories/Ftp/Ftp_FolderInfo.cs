using System;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository.Repositories.Ftp
{
    /// <summary>
    /// The information of a folder on an FTP server, read from its LIST line ("" for a folder known otherwise).
    /// </summary>
    internal class Ftp_FolderInfo : RepositoryFolderInfo, IFtp_FolderInfo
    {
        private readonly FtpListLine _line;
        private DateTime? _lastWriteTime;

        public Ftp_FolderInfo(string listLine)
        {
            _line = new FtpListLine(listLine);
            Name = _line.Name;
            Ftp = this;
        }

        public bool Supported
        {
            get { return _line.Style != Style.Unknown && _line.IsDirectory && !_line.IsDotEntry; }
        }

        public Style FtpStyle { get { return _line.Style; } }
        public string Permissions { get { return _line.Permissions; } }
        public string FileCode { get { return _line.FileCode; } }
        public string Owner { get { return _line.Owner; } }
        public string Group { get { return _line.Group; } }

        /// <summary>The time the LIST line gives, parsed when first asked (<see cref="FtpUtilities.ParseDateTimeString"/>).</summary>
        public override DateTime LastWriteTime
        {
            get { return _lastWriteTime ?? (_lastWriteTime = FtpUtilities.ParseDateTimeString(_line.Timestamp)).Value; }
            set { _lastWriteTime = value; }
        }

        internal string FullName_Internal
        {
            set { FullName = value; }
        }

        internal DateTime LastWriteTime_Internal
        {
            set { _lastWriteTime = value; }
        }
    }
}
