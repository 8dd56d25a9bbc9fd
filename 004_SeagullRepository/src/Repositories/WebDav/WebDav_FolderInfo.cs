using System;
using Seagull.CloudStorage;
using Seagull.Repository.Interfaces;

// ReSharper disable once CheckNamespace
namespace Seagull.Repository.Repositories.WebDav
{
    /// <summary>
    /// WebDav folder information implementation. Do not call this class directly. Instead, use its base classes.
    /// </summary>
    internal class WebDav_FolderInfo : RepositoryFolderInfo, IWebDav_FolderInfo
    {
        /// <summary>
        /// WebDav object
        /// </summary>
        private WebDavObject _folderObject;

        /// <summary>
        /// Constructor
        /// </summary>
        public WebDav_FolderInfo()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        public WebDav_FolderInfo(WebDavObject obj)
        {
            _folderObject = obj;
            // Supported mirrors IsFolder, but the getters below do not check it. With the
            // parameterless constructor, _folderObject is null.
            Supported = obj.IsFolder;
            WebDav = this;
        }

        #region IWebDav_FolderInfo Members

        public override DateTime CreationTime
        {
            get { return _folderObject.CreationDate; }
            set { base.CreationTime = value; }
        }

        public override string FullName
        {
            //WebDAv doesn't split hostname and folderName correctly, need to split it manually
            get { return 
                    WebDav_Folder.GetWebDavUriFromHttpAddress(_folderObject.FullUrl); }
            protected set { base.FullName = value; }
        }

        public override DateTime LastWriteTime
        {
            get { return _folderObject.LastModified; }
            set { base.LastWriteTime = value; }
        }

        public override string Name
        {
            get
            {
                // The trailing slash is trimmed first so "…/a/b/" and "…/a/b" give the same
                // result.
                return Path.GetDirectoryName(_folderObject.FullUrl.TrimEnd('/'));
            }
            protected set { base.Name = value; }
        }

        /// <summary>
        /// This is a folder.
        /// </summary>
        public bool Supported { get; private set; }

        #endregion
    }
}
