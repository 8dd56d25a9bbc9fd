/*
 * Exposes SFTP folder times from a TElSftpFileAttributes set. Each time getter returns the SFTP
 * value only when its flag is included in the attributes, and otherwise falls back to the base
 * value. Setters pass a change to the owning SFTP_Folder's SetAttribute as a fresh attributes
 * object that carries just the one time and its flag. A set does not update the cached attributes,
 * so a getter keeps returning the earlier SFTP time held by this object.
 */
using System;
using SBSftpCommon;
using Seagull.Repository.Interfaces;

// ReSharper disable once CheckNamespace
namespace Seagull.Repository.Repositories.SFTP
{
    /// <summary>
    /// SFTP folder information implementation.
    /// </summary>
    internal class SFTP_FolderInfo : RepositoryFolderInfo, ISftp_FolderInfo
    {
        /// <summary>
        /// Attribute flag for the last access time
        /// </summary>
        private const int AttributeATime = 64;

        /// <summary>
        /// Attribute flag for the last write time
        /// </summary>
        private const int AttributeMTime = 128;

        /// <summary>
        /// Attribute flag for the creation time
        /// </summary>
        private const int AttributeCTime = 256;

        /// <summary>
        /// Folder that owns these attributes
        /// </summary>
        private SFTP_Folder _owner;

        /// <summary>
        /// SFTP attributes of the folder
        /// </summary>
        private TElSftpFileAttributes _attributes;

        /// <summary>
        /// Supported flag
        /// </summary>
        private bool _supported;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path"></param>
        /// <param name="attributes"></param>
        /// <param name="owner"></param>
        public SFTP_FolderInfo(string path, TElSftpFileAttributes attributes, SFTP_Folder owner)
        {
            // Name and FullName are fixed here from the path. The attributes must not be null,
            // since every time property reads them.
            Name = Path.GetDirectoryName(path);
            FullName = path;
            _owner = owner;
            _attributes = attributes;
            // The class has no other constructor, so Supported is true for every instance.
            _supported = true;
        }

        public override DateTime LastWriteTime
        {
            get
            {
                if (_attributes.IsAttributeIncluded(AttributeMTime))
                {
                    return _attributes.MTime;
                }
                else
                {
                    return base.LastWriteTime;
                }
            }
            set
            {
                if (_attributes.IsAttributeIncluded(AttributeMTime) && _owner != null)
                {
                    // The new attributes include only the MTime flag, so they carry just the write
                    // time.
                    TElSftpFileAttributes saveAttr = new TElSftpFileAttributes
                        { MTime = value, IncludedAttributes = AttributeMTime };
                    _owner.SetAttribute(saveAttr);
                }
                else
                {
                    // Reached when the SFTP attributes lack a write time or no owner exists; the
                    // value is then kept only in the base property.
                    base.LastWriteTime = value;
                }
            }
        }

        public override DateTime CreationTime
        {
            get
            {
                if (_attributes.IsAttributeIncluded(AttributeCTime))
                {
                    return _attributes.CTime;
                }
                else
                {
                    return base.CreationTime;
                }
            }
            set
            {
                // Unlike the other setters, if the creation-time flag is included but the owner is
                // null, the value is neither sent nor stored in the base.
                if (_attributes.IsAttributeIncluded(AttributeCTime))
                {
                    if (_owner != null)
                    {
                        TElSftpFileAttributes saveAttr = new TElSftpFileAttributes
                            { CTime = value, IncludedAttributes = AttributeCTime };
                        _owner.SetAttribute(saveAttr);
                    }
                }
                else
                {
                    base.CreationTime = value;
                }
            }
        }

        public override DateTime LastAccessTime
        {
            get
            {
                if (_attributes.IsAttributeIncluded(AttributeATime))
                {
                    return _attributes.ATime;
                }
                else
                {
                    return base.LastAccessTime;
                }
            }
            set
            {
                // Same rule as the write time: both the access-time flag and an owner are needed,
                // or else the value goes to the base property.
                if (_attributes.IsAttributeIncluded(AttributeATime) && _owner != null)
                {
                    TElSftpFileAttributes saveAttr = new TElSftpFileAttributes
                        { ATime = value, IncludedAttributes = AttributeATime };
                    _owner.SetAttribute(saveAttr);
                }
                else
                {
                    base.LastAccessTime = value;
                }
            }
        }

        /// <summary>
        /// This is a folder
        /// </summary>
        public bool Supported
        {
            get { return _supported; }
        }
    }
}
