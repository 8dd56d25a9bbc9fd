/*
 * Wraps an SFTP attribute set for one remote file. Each getter returns the server value when that
 * attribute's flag is present in IncludedAttributes, otherwise the base value. Setters send a
 * one-field attribute update through the owning SFTP_File when the flag is present, otherwise they
 * store the value in the base.
 */
using System;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository.Repositories.SFTP
{
	/// <summary>
	/// Encapsulates the file information for an SFTP element
	/// </summary>
	class SFTP_FileInfo : RepositoryFileInfo, ISFtp_FileInfo
	{
		/// <summary>
		/// Flags tested against the IncludedAttributes mask of the attribute set.
		/// </summary>
		private const int SizeAttribute = 1;
		private const int AccessTimeAttribute = 64;
		private const int ModifyTimeAttribute = 128;
		private const int CreateTimeAttribute = 256;

		private SBSftpCommon.TElSftpFileAttributes _attributes;
		private SFTP_File _owner;
		private bool _supported;

		/// <summary>
		/// For WinForms serialization
		/// </summary>
		public SFTP_FileInfo()
		{
		}

		public SFTP_FileInfo(string fullName, SBSftpCommon.TElSftpFileAttributes attributes, SFTP_File owner)
		{
			FullName = fullName;
			Name = Path.GetFileName(fullName);
			_attributes = attributes;
			_owner = owner;
			_supported = true;
		}

		#region Repository File Info Members
		public override Int64 Length
		{
			get
			{
				// Tests the mask directly with a bitwise AND instead of IsAttributeIncluded.
				if ((this._attributes.IncludedAttributes & SizeAttribute) > 0)
				{
					return _attributes.Size;
				}
				return base.Length;
			}
		}
		public override DateTime CreationTime
		{
			get
			{
				if (this._attributes.IsAttributeIncluded(CreateTimeAttribute))
				{
                    return _attributes.CTime;
				}
                return base.CreationTime;
			}
			set
			{
				if (this._attributes.IsAttributeIncluded(CreateTimeAttribute))
				{
					// When the flag is present but there is no owner, the new value is dropped
					// rather than stored in the base.
					if (_owner != null)
					{
						// The update object carries only the creation-time flag, so only that
						// field is sent. _attributes itself is not changed here.
						_owner.SetAttribute(new SBSftpCommon.TElSftpFileAttributes
						{
							CTime = value,
                            IncludedAttributes = CreateTimeAttribute
						});
					}
				}
				else
				{
					base.CreationTime = value;
				}
			}
		}
		public override DateTime LastWriteTime
		{
			get
			{
				if (this._attributes.IsAttributeIncluded(ModifyTimeAttribute))
				{
					return _attributes.MTime;
				}
				return base.LastWriteTime;
			}
			set
			{
				// Unlike CreationTime, a missing owner falls back to storing the value in the
				// base.
				if ((this._attributes.IsAttributeIncluded(ModifyTimeAttribute)) && (_owner != null))
				{
					_owner.SetAttribute(new SBSftpCommon.TElSftpFileAttributes
						{
							MTime = value,
                            IncludedAttributes = ModifyTimeAttribute
						});
				}
				else
				{
					base.LastWriteTime = value;
				}
			}
		}

		public override DateTime LastAccessTime
		{
			get
			{
				if(this._attributes.IsAttributeIncluded(AccessTimeAttribute))
				{
					return _attributes.ATime;
				}
				return base.LastAccessTime;
			}
			set
			{
				if ((this._attributes.IsAttributeIncluded(AccessTimeAttribute)) && (_owner != null))
				{
					_owner.SetAttribute(new SBSftpCommon.TElSftpFileAttributes
					{
						ATime = value,
                        IncludedAttributes = AccessTimeAttribute
					});
				}
				else
				{
					base.LastAccessTime = value;
				}
			}
		}
		#endregion

		#region ISfFTPFileInfo Members

		/// <summary>
		/// True only for objects built by the three-argument constructor.
		/// </summary>
		public bool Supported
		{
			get
			{
				return _supported;
			}
		}

		#endregion
	}
}
