using Seagull.Repository.Repositories.Ftp;

namespace Seagull.Repository.Interfaces
{    
    /// <summary>
    /// Interface for determining FTP file information.
    /// </summary>
    public interface IFtp_FileInfo
    {   
        /// <summary>
        /// Gets if FTP info is supported.
        /// </summary>
        bool Supported
        {
            // Only getters are declared, so none of these FTP details can be set through this
            // interface.
            get;
        }

        /// <summary>
        /// Gets the FTP style.
        /// </summary>
        Style FtpStyle
        {
            // Style comes from the Ftp repositories namespace imported above.
            get;
        }

        /// <summary>
        /// Gets the file permissions.
        /// </summary>
        string Permissions
        {
            get;
        }

        /// <summary>
        /// Gets the file code.
        /// </summary>
        string FileCode
        {
            get;
        }

        /// <summary>
        /// Gets the file owner.
        /// </summary>
        string Owner
        {
            get;
        }

        /// <summary>
        /// Gets the file group.
        /// </summary>
        string Group
        {
            get;
        }
    }
}
