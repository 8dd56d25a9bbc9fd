/*
 * Builds a repository whose root is a Dropbox_Folder made from the path string or the URI's
 * original text, with the given settings passed through unchanged.
 */
using System;

using Seagull.Repository.Repositories.Dropbox;


namespace Seagull.Repository.Repositories.Dropbox
{
    internal class Dropbox_Repository : Repository
    {
        internal Dropbox_Repository(string uriPath, RepositorySettings settings)
            : base(uriPath)
        {
            _rootFolder = new Dropbox_Folder(uriPath, settings);
        }

        internal Dropbox_Repository(Uri uri, RepositorySettings settings)
            : base(uri.OriginalString)
        {
            _rootFolder = new Dropbox_Folder(uri.OriginalString, settings);
        }
    }
}
