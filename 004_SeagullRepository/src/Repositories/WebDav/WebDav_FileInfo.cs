/*
 * Presents a WebDAV object as a repository file. CreationTime, LastWriteTime, Length and FullName
 * are read from the held object on each access. Name is derived from FullName, so it follows any
 * change in the object's URL. The WebDav facet points to this object.
 */
using System;
using Seagull.CloudStorage;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository.Repositories.WebDav
{
    /// <summary>
    /// The information of a file on a WebDAV server (mirrors <see cref="WebDav_FolderInfo"/>).
    /// </summary>
    internal class WebDav_FileInfo : RepositoryFileInfo, IWebDav_FileInfo
    {
        private WebDavObject _fileObject;

        public WebDav_FileInfo()
        {
        }

        public WebDav_FileInfo(WebDavObject obj)
        {
            _fileObject = obj;
            // Fixed at construction: a folder object yields Supported false.
            Supported = !obj.IsFolder;
            WebDav = this;
        }

        public override DateTime CreationTime
        {
            get { return _fileObject.CreationDate; }
            set { base.CreationTime = value; }
        }

        public override string FullName
        {
            // The object's HTTP address is turned into the repository's WebDAV URI form on each
            // read.
            get { return WebDav_Folder.GetWebDavUriFromHttpAddress(_fileObject.FullUrl); }
            protected set { base.FullName = value; }
        }

        public override DateTime LastWriteTime
        {
            get { return _fileObject.LastModified; }
            set { base.LastWriteTime = value; }
        }

        public override long Length
        {
            get { return _fileObject.Length; }
        }

        public override string Name
        {
            // Computed from FullName on each read: a FullName ending ".../docs/a.txt" gives
            // "a.txt".
            get { return Path.GetFileName(FullName); }
            protected set { base.Name = value; }
        }

        public bool Supported { get; private set; }
    }
}
