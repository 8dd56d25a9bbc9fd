// Stand-in for SecureBlackbox's SBSftpCommon (SFTP attributes, listing entries and errors), used by the SFTP client
// stand-in that hands on to SSH.NET.
using System;

namespace SBSftpCommon
{
    public enum TSBSftpFileType { ftFile, ftDirectory, ftSymblink, ftSpecial, ftUnknown }

    /// <summary>The attributes of a remote file; IncludedAttributes tells which are set (1 size, 32 permissions, 64 access time, 128 modify time, 256 creation time).</summary>
    public class TElSftpFileAttributes
    {
        public int IncludedAttributes { get; set; }
        public long Size { get; set; }
        public DateTime ATime { get; set; }
        public DateTime MTime { get; set; }
        public DateTime CTime { get; set; }
        public TSBSftpFileType FileType { get; set; } = TSBSftpFileType.ftUnknown;
        public bool UserRead { get; set; }
        public bool UserWrite { get; set; }
        public bool Directory { get { return FileType == TSBSftpFileType.ftDirectory; } }

        public bool IsAttributeIncluded(int attribute)
        {
            return (IncludedAttributes & attribute) != 0;
        }
    }

    /// <summary>An entry of a directory listing.</summary>
    public class TElSftpFileInfo
    {
        public string Name { get; set; }
    }

    /// <summary>An error the SFTP server answered; ErrorCode is the SFTP status (2 no such file, 3 permission denied, 4 failure).</summary>
    public class EElSFTPError : Exception
    {
        public EElSFTPError(int errorCode, string message, Exception innerException = null) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
